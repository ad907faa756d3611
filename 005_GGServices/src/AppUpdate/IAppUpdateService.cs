using System.Threading.Tasks;

namespace GG.Services.AppUpdate;

public interface IAppUpdateService
{
    /// <summary>
    /// Downloads the latest available update and validates it.
    /// </summary>
    /// <returns>
    /// Fully validated path to the installer. 
    /// <c>null</c> if no new update was made available, or the download or validation failed.
    /// </returns>
    Task<string?> DownloadAndValidateUpdate();

    /// <summary>
    /// Launches a previously downloaded and validated installer to perform the update.
    /// </summary>
    /// <returns>
    /// <c>true</c> if the update installer launched, or <c>false</c> if it could not.
    /// </returns>
    bool TriggerInstall();
}
