/*
 * Two update-service switches: skip opening the frontend, and update the installer silently.
 */
namespace GG.Models.AppUpdate.WindowsService;

public class UpdateServiceFlags
{
    public bool SkipOpenFrontend { get; set; }
    public bool SilentInstallerUpdate { get; set; }
}
