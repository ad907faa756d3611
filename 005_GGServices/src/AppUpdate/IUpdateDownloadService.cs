using System;
using System.Threading.Tasks;
using GG.Models.AppUpdate;

namespace GG.Services.AppUpdate;

/// <summary>
/// Manages the local update download folder.
/// </summary>
public interface IUpdateDownloadService
{
    void ClearUpdateFolder();

    /// <summary>
    /// Check if there's a new update and download it.
    /// </summary>
    /// <param name="progress">The progress reporter of how much of the file has been downloaded.</param>
    /// <returns>
    /// (destinationPath, AppUpdateMetadata) on success; an empty path and null when already up to date. Failures throw.
    /// </returns>
    Task<(string installerPath, AppUpdateMetadata? updateMetadata)> CheckForUpdates(IProgress<int>? progress = null);
}
