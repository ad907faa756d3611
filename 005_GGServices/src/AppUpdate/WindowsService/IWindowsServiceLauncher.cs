/*
 * Declares launching an updater path with an optional checksum and update service flags.
 */
using GG.Models.AppUpdate.WindowsService;

namespace GG.Services.AppUpdate.WindowsService;

public interface IWindowsServiceLauncher
{
    void LaunchInstallerWithUpdateService(string updaterPath, string? checksum,
        UpdateServiceFlags flags);
}
