/*
 * Asks an update server whether a newer release exists and, if so, downloads its installer into an
 * updates folder under the data path. The constructor fixes the check URL once: it chooses the
 * production or staging base from the environment, then optionally moves it onto a configured
 * server address. CheckForUpdates builds the query from the app version, OS and app ID. A 204
 * reply clears stored update metadata and the updates folder. Otherwise it parses the reply,
 * resumes the installer download, stores a fresh metadata record and returns the installer path
 * together with the server's metadata.
 */
using System.Collections.Specialized;
using System.Net;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using System.Text.Json;

using System.IO.Abstractions;

using GG.Services.Utilities;
using GG.Services.AppID;
using GG.Services.ApplicationConfiguration;
using GG.Services.HttpClients;
using GG.Services.OSInfo;
using GG.Models.AppUpdate;

using SteelSeries.GG.Logging;
using System.Web;

namespace GG.Services.AppUpdate
{
    public class UpdateDownloadService : IUpdateDownloadService
    {
        private static readonly Uri s_prodAppUpdateCheckUrl = new Uri("https://updates.example/api/v2/releases/gg/check-version");
        private static readonly Uri s_stagingAppUpdateCheckUrl = new Uri("https://staging-updates.example/api/v2/releases/gg/check-version");
        private readonly IFileSystem _fileSystem;
        private readonly IApplicationConfigurationService _applicationConfigurationService;
        private readonly IAppIDService _appIDService;
        private readonly IRemoteHttpClient _remoteHttpClient;
        private readonly IOSInfoService _osInfoService;
        private readonly IAppUpdateMetadataRepository _metadataRepository;
        private readonly ILogger _logger;
        private readonly Uri _baseUpdateCheckUrl;

        public UpdateDownloadService(IFileSystem fileSystem, IApplicationConfigurationService applicationConfigurationService, IAppIDService appIDService, IRemoteHttpClient remoteHttpClient, IOSInfoService osInfoService, IAppUpdateMetadataRepository metadataRepository, ILogger logger)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
            _applicationConfigurationService = applicationConfigurationService ?? throw new ArgumentNullException(nameof(applicationConfigurationService));
            _appIDService = appIDService ?? throw new ArgumentNullException(nameof(appIDService));
            _remoteHttpClient = remoteHttpClient ?? throw new ArgumentNullException(nameof(remoteHttpClient));
            _osInfoService = osInfoService ?? throw new ArgumentNullException(nameof(osInfoService));
            _metadataRepository = metadataRepository ?? throw new ArgumentNullException(nameof(metadataRepository));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            // Every environment other than Production uses the staging check URL.
            _baseUpdateCheckUrl = _applicationConfigurationService.Environment == Models.ApplicationConfiguration.Env.Production ? s_prodAppUpdateCheckUrl : s_stagingAppUpdateCheckUrl;
            // A configured server address keeps the check's path.
            if (!string.IsNullOrEmpty(_applicationConfigurationService.UpdateServerAddress))
            {
                // Because AbsolutePath begins with a slash, combining it with the configured
                // address keeps only that address's scheme, host and port; any path in the
                // configured address is replaced by the check's path.
                _baseUpdateCheckUrl = new Uri(new Uri(_applicationConfigurationService.UpdateServerAddress), _baseUpdateCheckUrl.AbsolutePath);
            }
        }

        /// <summary>
        /// Only X64 has a mapping; any other architecture is logged and sent as an empty
        /// architecture parameter rather than failing the check.
        /// </summary>
        private string archString(Architecture arch)
        {
            switch (arch)
            {
                case Architecture.X64:
                    return "x64";
                default:
                    _logger.Error($"unknown platform arch {arch}");
                    return "";
            }
        }

        private Uri makeUpdateCheckUrl()
        {
            UriBuilder builder = new UriBuilder(_baseUpdateCheckUrl);
            // Parsing an empty string gives a collection whose ToString URL-encodes the added
            // pairs and joins them with '&'.
            NameValueCollection query = HttpUtility.ParseQueryString(string.Empty);
            query.Add("current_version", _applicationConfigurationService.AppVersion.ToString());
            query.Add("platform", "windows");
            query.Add("platform_version", _osInfoService.GetOSVersion());
            query.Add("architecture", archString(_osInfoService.GetOSArch()));
            query.Add("app_guid", _appIDService.EngineID);
            // Setting Query replaces whatever query the base URL carried.
            builder.Query = query.ToString();
            return builder.Uri;
        }

        private string updateFolder()
        {
            return Path.Combine(_applicationConfigurationService.DataPath, "updates");
        }

        public void ClearUpdateFolder()
        {
            IEnumerable<string> filePaths;
            try
            {
              // If listing the folder fails, the error is logged and the method returns without
              // deleting anything; only files directly in the folder are listed, so subfolders are
              // left alone.
              filePaths = _fileSystem.Directory.EnumerateFiles(updateFolder());
            }
            catch (Exception e)
            {
              _logger.Error("error enumerating update directory: " + e.Message);
              return;
            }

            foreach (var filePath in filePaths)
            {
              try
              {
                _fileSystem.File.Delete(filePath);
              }
              catch (Exception e)
              {
                // A file that cannot be deleted is logged at information level, and the loop goes
                // on with the remaining files.
                _logger.Information("error deleting update file " + filePath + ": " + e.Message);
              }
            }
        }

        public async Task<(string installerPath, AppUpdateMetadata? updateMetadata)> CheckForUpdates(IProgress<int>? progress = null)
        {
            // Nothing in this method catches exceptions; network errors, error statuses and bad
            // JSON all reach the caller.
            Uri url = makeUpdateCheckUrl();
            using HttpResponseMessage response = await _remoteHttpClient.GetAsync(url);
            response.EnsureSuccessStatusCode();
            // 204 counts as success, so it gets past EnsureSuccessStatusCode; here it means the
            // current version is already the latest.
            if (response.StatusCode == HttpStatusCode.NoContent)
            {
                // clear app update metadata since still on latest version
                _metadataRepository.ClearAppUpdateMetadata();
                ClearUpdateFolder();
                // An empty path with null metadata is how callers learn there is no update.
                return (string.Empty, null);
            }
            byte[] responseContent = await response.Content.ReadAsByteArrayAsync();
            // A body that is the JSON literal null is turned into a JsonException rather than a
            // null result.
            AppUpdateMetadata response_metadata = JsonSerializer.Deserialize<AppUpdateMetadata>(responseContent) ?? throw new JsonException("could not parse update data");
            _logger.Debug($"update check response: {response_metadata}");

            // The local file name is the last path segment of the installer URL; for example, a
            // URL ending in "/setup.exe" downloads to updates\setup.exe under the data path.
            string installerFileName = Path.GetFileName(response_metadata.InstallerURL);
            string installerPath = Path.Combine(updateFolder(), installerFileName);
            Uri installerUri = new Uri(response_metadata.InstallerURL);
            // The size returned by the download, not a size reported by the server, becomes
            // FileSize in the stored record.
            long actualFileSize = await _remoteHttpClient.ResumeDownload(installerUri, installerPath, progress);

            // The stored record starts with every readiness and downloading flag false and the
            // failure count at zero; if the server sent no OS version, the local one is used.
            AppUpdateMetadata updateMetadata = new AppUpdateMetadata()
            {
                ApplicationName = response_metadata.ApplicationName,
                Checksum = response_metadata.Checksum,
                PageURL = response_metadata.PageURL,
                FileSize = actualFileSize,
                IsUpdateDownloadReady = false,
                IsUpdateInstallReady = false,
                IsUpdateDownloading = false,
                OSVersion = response_metadata.OSVersion ?? _osInfoService.GetOSVersion(),
                Platform = response_metadata.Platform,
                FailureCount = 0,
                Type = response_metadata.Type,
                InstallerURL = response_metadata.InstallerURL,
                UpdateAvailable = true,
                Version = response_metadata.Version,
                Application = response_metadata.Application
            };
            _metadataRepository.StoreAppUpdateMetadata(updateMetadata);
            // The caller receives the server's parsed metadata, not the record just stored, so its
            // FileSize and OSVersion can differ from the stored values.
            return (installerPath, response_metadata);
        }
    }
}
