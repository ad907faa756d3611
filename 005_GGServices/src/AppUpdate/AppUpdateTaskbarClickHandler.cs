/*
 * Turns clicks on update notifications into calls on the update service. The constructor
 * subscribes to the click service's Clicked event, and Dispose unsubscribes once, so the handler
 * must be disposed to stop reacting. A retry click starts a download and validation run without
 * awaiting it, an install click triggers the install, and any other mode, including the in-app
 * popup, is only logged.
 */
using GG.Models.Taskbar;
using GG.Services.Taskbar;

namespace GG.Services.AppUpdate;

public class AppUpdateTaskbarClickHandler : IDisposable
{
    private readonly ITaskbarNotificationClickService _taskbarNotificationClickService;
    private readonly IAppUpdateService _appUpdateService;
    private readonly ILogger _logger;
    private bool _disposed;

    public AppUpdateTaskbarClickHandler(
        ITaskbarNotificationClickService taskbarNotificationClickService,
        IAppUpdateService appUpdateService,
        ILogger logger)
    {
        _taskbarNotificationClickService = taskbarNotificationClickService ?? throw new ArgumentNullException(nameof(taskbarNotificationClickService));
        _appUpdateService = appUpdateService ?? throw new ArgumentNullException(nameof(appUpdateService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));

        _taskbarNotificationClickService.Clicked += OnNotificationClicked;
    }

    protected virtual void Dispose(bool disposing)
    {
        if (_disposed)
        {
            return;
        }

        // Unsubscribing stops the click service from invoking this instance after disposal. The
        // flag makes repeated Dispose calls do nothing, and the disposing argument does not change
        // anything.
        _taskbarNotificationClickService.Clicked -= OnNotificationClicked;
        _disposed = true;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void OnNotificationClicked(object? sender, TaskbarNotificationClickedEventArgs e)
    {
        switch (e.Mode)
        {
            case TaskBarOnClickMode.DownloadAndValidateInstaller:
                // The task is discarded, so the click callback returns at once.
                // HandleDownloadAndValidateUpdate catches its own exceptions so that they are
                // logged.
                _ = HandleDownloadAndValidateUpdate();
                break;
            case TaskBarOnClickMode.InstallKSA:
                // TriggerInstall returns false both when no validated installer exists and when
                // the launch fails.
                if (!_appUpdateService.TriggerInstall())
                {
                    _logger.Error("install requested from taskbar click but the installer could not be launched");
                }
                break;
            default:
                _logger.Debug("Doing nothing after pop-up was clicked");
                break;
        }
    }

    private async Task HandleDownloadAndValidateUpdate()
    {
        try
        {
            await _appUpdateService.DownloadAndValidateUpdate();
        }
        catch (Exception ex)
        {
            _logger.Error($"error downloading/validating update from taskbar click: {ex.Message}");
        }
    }
}
