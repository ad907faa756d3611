/*
 * One downloadable component as described by the update server, and every JSON field is required.
 * Derived properties place its folder, version.json and executable under the game install path.
 * ShouldUpdate is true when the installed version differs from the latest one or when the
 * executable file is missing.
 */
using System;
using System.IO;
using TelnoTix.Launcher.Utilities;
using Newtonsoft.Json;
using Serilog;

namespace TelnoTix.Launcher.WebRequest
{
    public class UpdateItem
    {
        private static readonly ILogger _logger = Serilog.Log.ForContext<UpdateItem>();

        [JsonProperty("name", Required = Required.Always)]
        public string Name { get; private set; }

        [JsonProperty("version", Required = Required.Always)]
        public string LatestVersionText { get; private set; }
        
        [JsonProperty("url", Required = Required.Always)]
        public string Url { get; private set; }

        [JsonProperty("installPath", Required = Required.Always)]
        public string InstallPath { get; private set; }

        [JsonProperty("executableName", Required = Required.Always)]
        public string ExecutableName { get; private set; }

        [JsonIgnore]
        public Version InstalledVersion => AppUtility.GetVersionAtPath(FullVersionPath);

        [JsonIgnore]
        public Version LatestVersion => GetLatestVersion();

        /// <summary>
        /// Version's != compares component values, not references, and a null installed version
        /// counts as different.
        /// </summary>
        [JsonIgnore]
        public bool ShouldUpdate => LatestVersion != InstalledVersion || File.Exists(FullExecutablePath) == false;

        [JsonIgnore]
        public bool UpdateInProgress { get; set; }

        [JsonIgnore]
        public string DownloadDestinationPath { get; set; }

        /// <summary>
        /// Path.Combine returns the base unchanged for an empty InstallPath; UpdateStore identifies
        /// its primary item by that empty InstallPath.
        /// </summary>
        [JsonIgnore]
        public string FullInstallPath => Path.Combine(AppUtility.GameInstallPath, InstallPath);

        [JsonIgnore]
        public string FullVersionPath => Path.Combine(FullInstallPath, "version.json");

        [JsonIgnore]
        public string FullExecutablePath => Path.Combine(FullInstallPath, ExecutableName);

        private Version GetLatestVersion()
        {
            try
            {
                return new Version(LatestVersionText);
            }
            catch (Exception e)
            {
                _logger.Fatal(e, $"Failed to parse version for {Name}.");
                // A version text that new Version cannot parse, such as "v1.2", is logged and
                // replaced with the zero version, so ShouldUpdate and ToString do not throw.
                return AppUtility.ZeroVersion;
            }
        }

        public override string ToString() => $"{Name} - {LatestVersion}";
    }
}
