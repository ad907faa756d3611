/*
 * Downloads an available update, checks it, and later launches it, reporting each step to the
 * frontend over WebSocket events and through taskbar notifications. DownloadAndValidateUpdate lets
 * only one run proceed at a time. Each run asks the download service for an installer, compares
 * its MD5 hash with the metadata checksum, and verifies its embedded signature. Only after both
 * checks pass does it record the installer path and checksum. TriggerInstall refuses to launch
 * anything until a run has recorded that pair, and it hands the pair to the Windows service
 * launcher. A failure count shared by download and validation errors decides whether a
 * notification offers a retry or an in-app popup.
 */
using System.IO.Abstractions;
using System.Security.Cryptography;
using GG.Models.AppUpdate;
using GG.Models.AppUpdate.WindowsService;
using GG.Models.Eventing;
using GG.Models.Exceptions;
using GG.Models.Taskbar;
using GG.Models.WebSocket.Events;
using GG.Services.EventManager;
using GG.Services.AppUpdate.WindowsService;
using GG.Services.Certificate;
using GG.Services.Locales;
using GG.Services.Socket.Server;
using GG.Services.Taskbar;
using GG.Interop.Services.WinVerify;

namespace GG.Services.AppUpdate;

public class AppUpdateService : IAppUpdateService
{
    private readonly IFileSystem _fileSystem;
    private readonly IUpdateDownloadService _updateDownloadService;
    private readonly IVerifySignatureService _verifySignatureService;
    private readonly ITaskbarService _taskbarService;
    private readonly ILocalesService _localesService;
    private readonly IWindowsServiceLauncher _windowsServiceLauncher;
    private readonly IEventManagerService _eventManagerService;
    private readonly ILogger _logger;
    /// <summary>
    /// This count only ever grows during the service's lifetime, and download and validation
    /// failures share it. The first failure of either kind has a count of 1, and every later one is
    /// 2 or more.
    /// </summary>
    private int _errorCount;
    /// <summary>
    /// This and the checksum below are set together only after both the checksum and the signature
    /// checks pass, and TriggerInstall requires both of them.
    /// </summary>
    private string? _validatedInstallerPath;
    private string? _validatedInstallerChecksum;
    private readonly string _defaultAppName = "SteelSeries GG";
    /// <summary>
    /// A count of 1 lets at most one download/validate run execute at a time.
    /// </summary>
    private readonly SemaphoreSlim _downloadSemaphore = new(1, 1);

    public AppUpdateService(
        IFileSystem fileSystem,
        IUpdateDownloadService updateDownloadService,
        IVerifySignatureService verifySignatureService,
        ITaskbarService taskbarService,
        ILocalesService localesService,
        IWindowsServiceLauncher windowsServiceLauncher,
        IEventManagerService eventManagerService,
        ILogger logger
    )
    {
        _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        _updateDownloadService = updateDownloadService ?? throw new ArgumentNullException(nameof(updateDownloadService));
        _verifySignatureService = verifySignatureService ?? throw new ArgumentNullException(nameof(verifySignatureService));
        _taskbarService = taskbarService ?? throw new ArgumentNullException(nameof(taskbarService));
        _localesService = localesService ?? throw new ArgumentNullException(nameof(localesService));
        _windowsServiceLauncher = windowsServiceLauncher ?? throw new ArgumentNullException(nameof(windowsServiceLauncher));
        _eventManagerService = eventManagerService ?? throw new ArgumentNullException(nameof(eventManagerService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public async Task<string> DownloadAndValidateUpdate()
    {
        // guard against overlapping invocations
        if (!await _downloadSemaphore.WaitAsync(0))
        {
            _logger.Debug("DownloadAndValidateUpdate already in progress, skipping overlapping call");
            return string.Empty;
        }

        try
        {
            return await DownloadAndValidateUpdateInternal();
        }
        finally
        {
            // The semaphore is released even when the run throws, so a failure cannot block every
            // later call.
            _downloadSemaphore.Release();
        }
    }

    private async Task<string> DownloadAndValidateUpdateInternal()
    {
        string installerPath;
        AppUpdateMetadata? metadata;
        // A new run may clear the update folder, so an earlier validated installer no longer counts.
        _validatedInstallerPath = null;
        _validatedInstallerChecksum = null;

        try
        {
            // Each progress value reported by the download is forwarded to the frontend as a
            // download-progress event.
            var progressHandler = new SynchronousProgress<int>(progress =>
            {
                _eventManagerService.SendMessage(
                    GG.Models.WebSocket.Events.AppUpdateDownloadProgress.Build(progress),
                    ConnectionGroup.Frontend
                );
            });
            (installerPath, metadata) = await _updateDownloadService.CheckForUpdates(progressHandler);

            // An empty path means there is no update to install. This is not an error, so the
            // failure count is left unchanged.
            if (installerPath == string.Empty)
            {
                // no update available, send current version event
                _eventManagerService.SendMessage(
                    AppUpdateVersionIsCurrent.Build(),
                    ConnectionGroup.Frontend
                );
                return string.Empty;
            }

            // A non-empty path without metadata throws here, and the catch below counts it as a
            // download failure.
            ArgumentNullException.ThrowIfNull(metadata, nameof(metadata));
        }
        catch (Exception ex)
        {
            _errorCount++;
            _logger.Error($"error downloading installer: {ex.Message}");
            _eventManagerService.SendMessage(
                AppUpdateDownloadError.Build(_errorCount),
                ConnectionGroup.Frontend
            );

            // The notification text is chosen from the count that was just incremented.
            ShowDownloadFailureNotification(_errorCount);
            return string.Empty;
        }

        try
        {
            using (var file = _fileSystem.File.OpenRead(installerPath))
            {
                var hash = await MD5.HashDataAsync(file);
                // Convert.FromHexString throws on text that is not valid hex, and the catch below
                // then treats it as a validation failure. For example, "0A1B" becomes the bytes
                // 0x0A, 0x1B.
                var checksumBytes = Convert.FromHexString(metadata.Checksum);
                if (!hash.SequenceEqual(checksumBytes))
                {
                    throw new ValidationException("updater checksum validation failed");
                }
            }

            // This runs only after the checksum matched, and any result other than Success is
            // rejected.
            var result = _verifySignatureService.VerifyEmbeddedSignature(installerPath);
            if (result != WinVerifyTrustResult.Success)
            {
                throw new ValidationException($"bad installer verification result: {result}");
            }

            // Only this point makes the installer eligible for TriggerInstall.
            _validatedInstallerPath = installerPath;
            _validatedInstallerChecksum = metadata.Checksum;

            // The download-ready event is sent before the install-ready event, which carries the
            // version and the update-available flag.
            _eventManagerService.SendMessage(
                AppUpdateDownloadReady.Build(),
                ConnectionGroup.Frontend
            );

            _eventManagerService.SendMessage(
                AppUpdateInstallReady.Build(metadata.Version, metadata.UpdateAvailable),
                ConnectionGroup.Frontend
            );

            ShowDownloadSuccessNotification(metadata);
            // Returning the path signals success to the caller. Every failure path returns "".
            return installerPath;
        }
        catch (Exception ex)
        {
            _errorCount++;
            _logger.Error($"error validating installer: {ex.Message}");

            _eventManagerService.SendMessage(
                AppUpdateValidationError.Build(_errorCount),
                ConnectionGroup.Frontend
            );

            // metadata is always set here, because the first try block returns or throws when it
            // would be missing.
            ShowVerificationFailureNotification(_errorCount, metadata);
            // The downloaded files are deleted, so the next run starts from an empty update
            // folder.
            _updateDownloadService.ClearUpdateFolder();
            return string.Empty;
        }
    }

    public bool TriggerInstall()
    {
        // Both values must be present. They are null before the first successful run and during
        // any run in progress.
        if (string.IsNullOrEmpty(_validatedInstallerPath) || string.IsNullOrEmpty(_validatedInstallerChecksum))
        {
            _logger.Warning("TriggerInstall called with no validated update available to install");
            return false;
        }

        try
        {
            // The launcher receives the checksum along with the path, and a default
            // UpdateServiceFlags instance is passed.
            _windowsServiceLauncher.LaunchInstallerWithUpdateService(
                _validatedInstallerPath,
                _validatedInstallerChecksum,
                new UpdateServiceFlags()
            );

            // The start event is sent only if the launch call did not throw.
            _eventManagerService.SendMessage(
                AppUpdateInstallStarted.Build(),
                ConnectionGroup.Frontend
            );

            return true;
        }
        catch (Exception ex)
        {
            _logger.Error($"error triggering installer: {ex.Message}");
            return false;
        }
    }

    private void ShowVerificationFailureNotification(int failureCount, AppUpdateMetadata? metadata)
    {
        var title = _localesService.GetLocalizedText("main.update.inAppUpdate.verificationFailureNotification.title");
        // On the first failure, clicking the notification starts a new download and validation
        // run. After that, clicking opens the in-app popup.
        if (failureCount <= 1)
        {
            var text = ReplacePlaceholders(_localesService.GetLocalizedText("main.update.inAppUpdate.verificationFailureNotification.text1"), metadata);
            _taskbarService.DisplayNotification(title, text, TaskBarOnClickMode.DownloadAndValidateInstaller);
            return;
        }

        var text2 = ReplacePlaceholders(_localesService.GetLocalizedText("main.update.inAppUpdate.verificationFailureNotification.text2"), metadata);
        _taskbarService.DisplayNotification(title, text2, TaskBarOnClickMode.InAppPopup);
    }

    private void ShowDownloadFailureNotification(int failureCount)
    {
        var title = _localesService.GetLocalizedText("main.update.inAppUpdate.downloadFailureNotification.title");
        if (failureCount <= 1)
        {
            // No metadata exists yet, so #VERSION# becomes empty and #APP# falls back to the
            // default name.
            var text = ReplacePlaceholders(_localesService.GetLocalizedText("main.update.inAppUpdate.downloadFailureNotification.text1"), null);
            _taskbarService.DisplayNotification(title, text, TaskBarOnClickMode.DownloadAndValidateInstaller);
            return;
        }

        var text2 = ReplacePlaceholders(_localesService.GetLocalizedText("main.update.inAppUpdate.downloadFailureNotification.text2"), null);
        _taskbarService.DisplayNotification(title, text2, TaskBarOnClickMode.InAppPopup);
    }

    private void ShowDownloadSuccessNotification(AppUpdateMetadata metadata)
    {
        var title = _localesService.GetLocalizedText("main.update.inAppUpdate.installNotification.title");
        var text = _localesService.GetLocalizedText("main.update.inAppUpdate.installNotification.text");

        text = ReplacePlaceholders(text, metadata);

        // The InstallKSA click mode leads to TriggerInstall in the click handler.
        _taskbarService.DisplayNotification(title, text, TaskBarOnClickMode.InstallKSA);
    }

    /// <summary>
    /// For example, with "#APP# #VERSION#", Version "2.1" and an empty ApplicationName, the result
    /// is the default name followed by " 2.1". A null data also empties #VERSION#.
    /// </summary>
    private string ReplacePlaceholders(string text, AppUpdateMetadata? data)
    {
        text = text.Replace("#VERSION#", data?.Version ?? string.Empty);

        if (!string.IsNullOrEmpty(data?.ApplicationName))
        {
            text = text.Replace("#APP#", data.ApplicationName);
        }
        else
        {
            text = text.Replace("#APP#", _defaultAppName);
        }

        return text;
    }
}
