/*
 * Lists the install folders of packages registered for the current user, dropping packages that
 * report no installed location.
 */
using System.Collections.Generic;
using System.Linq;
using Windows.Management.Deployment;
using GG.Models.AppWindowParser;

namespace GG.Services.AppWindowParser
{
    public class AppxInstallLocationService : IAppxInstallLocationService
    {
        public IEnumerable<string> GetAppxInstallLocations()
        {
            PackageManager packageManager = new PackageManager();
            // An empty user security id makes FindPackagesForUser return the current user's
            // packages.
            var packages = packageManager.FindPackagesForUser(string.Empty);
            return ExtractInstallLocations(packages.Select(package => package.InstalledLocation?.Path));
        }

        internal static List<string> ExtractInstallLocations(IEnumerable<string> installLocations)
        {
            // Null, empty and whitespace entries are removed, and the remaining entries keep their
            // order.
            return installLocations.Where(installLocation => !string.IsNullOrWhiteSpace(installLocation))
                                   .ToList();
        }
    }
}
