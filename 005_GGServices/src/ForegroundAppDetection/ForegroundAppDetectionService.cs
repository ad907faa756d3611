/*
 * Turns focus-change notifications into foreground-app messages for the service connection group.
 * Each non-zero window handle from the focus event becomes the pending handle and restarts a
 * one-shot timer, so only the last handle of a burst reaches HandleWindowFocusChanged. Under
 * _detectionLock, that method swaps in a new token source and detection run, then cancels the
 * previous run and disposes its source after the run ends. The run resolves the window to an app
 * through the window parser and publishes one message unless it was cancelled first. Failures from
 * every stage go to LogDetectionErrorOnce.
 */
using GG.Interop.Services.WindowEvents;
using GG.Interop.Services.WindowManagement;
using GG.Services.AppWindowParser;
using GG.Services.EventManager;
using GG.Services.Socket.Server;
using GG.Models.AppWindowParser;
using GG.Models.WebSocket.Events;
using SteelSeries.GG.Logging;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace GG.Services.ForegroundAppDetection
{
    /// <summary>
    /// Detects foreground application changes and emits ForegroundAppChangeMessage events.
    ///
    /// Overlap handling:
    /// - Focus notifications are debounced.
    /// - Every detection run owns a CancellationToken.
    /// - A new run requests cancellation of the previous run and disposes its token source once it completes.
    /// - A cancelled run does not publish its result message.
    /// - Only the first detection error per service lifetime is logged.
    /// </summary>
    public class ForegroundAppDetectionService : IForegroundAppDetectionService, IDisposable
    {
        /// <summary>
        /// This is the quiet period after the last focus event before detection starts. For
        /// example, events at 0, 100 and 200 ms cause one run at about 450 ms, using the handle
        /// seen at 200 ms.
        /// </summary>
        private static readonly TimeSpan s_applicationDetectDebounceDelay = TimeSpan.FromMilliseconds(250);

        private readonly ILogger _logger;
        private readonly IFocusWindowEventsService _focusWindowEventsService;
        private readonly IWindowManagementService _windowManagementService;
        private readonly IEventManagerService _eventManagerService;
        private readonly IAppWindowParserService _appWindowParserService;
        /// <summary>
        /// Guards _pendingHwnd, _debounceTimer and the current token source and task, which must be
        /// replaced together.
        /// </summary>
        private readonly object _detectionLock = new();
        /// <summary>
        /// Kept separate from _detectionLock so that error logging does not contend with focus
        /// handling or run replacement.
        /// </summary>
        private readonly object _errorLock = new();

        /// <summary>
        /// Starts out paired with the completed task, so the first real run has a previous pair to
        /// cancel and dispose.
        /// </summary>
        private CancellationTokenSource _currentDetectionCancellationTokenSource = new();
        private Task _currentDetectionTask = Task.CompletedTask;
        private Timer? _debounceTimer;
        private IntPtr _pendingHwnd = IntPtr.Zero;
        private bool _oneErrorLogged;
        private bool _disposed;

        public ForegroundAppDetectionService(
            ILogger logger,
            IFocusWindowEventsService focusWindowEventsService,
            IWindowManagementService windowManagementService,
            IEventManagerService eventManagerService,
            IAppWindowParserService appWindowParserService)
        {
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _focusWindowEventsService = focusWindowEventsService ?? throw new ArgumentNullException(nameof(focusWindowEventsService));
            _windowManagementService = windowManagementService ?? throw new ArgumentNullException(nameof(windowManagementService));
            _eventManagerService = eventManagerService ?? throw new ArgumentNullException(nameof(eventManagerService));
            _appWindowParserService = appWindowParserService ?? throw new ArgumentNullException(nameof(appWindowParserService));

            // The subscription lasts until Dispose(true) removes it.
            _focusWindowEventsService.FocusWindowChanged += OnFocusWindowChanged;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (_disposed) return;
            // The flag is set before the disposing check, so any later call returns at once,
            // whatever its argument.
            _disposed = true;

            if (!disposing) return;

            _focusWindowEventsService.FocusWindowChanged -= OnFocusWindowChanged;

            CancellationTokenSource currentCancellationTokenSource;
            Task currentTask;

            lock (_detectionLock)
            {
                currentCancellationTokenSource = _currentDetectionCancellationTokenSource;
                currentTask = _currentDetectionTask;
                // The timer is disposed and cleared under the lock, so a focus handler cannot swap
                // or re-arm it halfway through.
                _debounceTimer?.Dispose();
                _debounceTimer = null;
            }

            // Cancels the current run. The helper below cancels again, which has no further
            // effect, and disposes the source once that run finishes.
            currentCancellationTokenSource.Cancel();
            CancelAndDisposeWhenTaskCompletes(currentCancellationTokenSource, currentTask);
        }

        private void OnFocusWindowChanged(object? _sender, FocusWindowChangedEventArgs eventArgs)
        {
            try
            {
                var hwnd = eventArgs.Hwnd;

                // A zero handle returns before the lock, so it neither replaces the pending handle
                // nor restarts the timer.
                if (hwnd == IntPtr.Zero) return;

                lock (_detectionLock)
                {
                    _pendingHwnd = hwnd;

                    if (_debounceTimer is null)
                    {
                        // An infinite period makes the timer fire once. Change re-arms it for one
                        // more firing, pushing the deadline back by the full delay from now.
                        _debounceTimer = new Timer(
                            OnDebouncedWindowFocusChange,
                            state: null,
                            dueTime: s_applicationDetectDebounceDelay,
                            period: Timeout.InfiniteTimeSpan);
                    }
                    else
                    {
                        _debounceTimer.Change(s_applicationDetectDebounceDelay, Timeout.InfiniteTimeSpan);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are caught here so that nothing is thrown back into the focus event
                // source.
                LogDetectionErrorOnce(ex.Message);
            }
        }

        private void OnDebouncedWindowFocusChange(object? _state)
        {
            try
            {
                // The returned task is discarded. The run catches and logs its own failures, so
                // this catch only sees errors from starting it.
                HandleWindowFocusChanged();
            }
            catch (Exception ex)
            {
                LogDetectionErrorOnce(ex.Message);
            }
        }

        private Task HandleWindowFocusChanged()
        {
            IntPtr hwnd;
            Task previousTask;
            CancellationTokenSource previousCancellationTokenSource;
            Task currentTask;

            lock (_detectionLock)
            {
                hwnd = _pendingHwnd;
                previousTask = _currentDetectionTask;
                previousCancellationTokenSource = _currentDetectionCancellationTokenSource;

                _currentDetectionCancellationTokenSource = new CancellationTokenSource();
                // RunDetectionTask begins with Task.Yield, so this call returns almost at once and
                // the lock is not held while detection works.
                currentTask = RunDetectionTask(hwnd, _currentDetectionCancellationTokenSource.Token);
                _currentDetectionTask = currentTask;
            }

            // Done outside the lock. The previous source is cancelled now but disposed only after
            // its task ends, so the older run is not checking a token whose source has already
            // been disposed.
            CancelAndDisposeWhenTaskCompletes(previousCancellationTokenSource, previousTask);

            return currentTask;
        }

        private async Task RunDetectionTask(IntPtr hwnd, CancellationToken cancellationToken)
        {
            await Task.Yield();

            try
            {
                // A handle that is not really visible is replaced by the current foreground window
                // before parsing.
                if (!_windowManagementService.IsWindowReallyVisible(hwnd))
                {
                    hwnd = _windowManagementService.GetForegroundWindow();
                }

                WindowInformationResult windowInformationResult =
                    await _appWindowParserService.GetWindowInformation(hwnd, cancellationToken).ConfigureAwait(false);

                // An Error status is logged, subject to the once-per-lifetime rule. Any other
                // non-success status ends the run silently.
                if (windowInformationResult.Status == WindowInformationStatus.Error)
                {
                    string error = string.IsNullOrWhiteSpace(windowInformationResult.ErrorMessage)
                        ? "window parser error"
                        : windowInformationResult.ErrorMessage;

                    LogDetectionErrorOnce(error);
                    return;
                }

                if (windowInformationResult.Status != WindowInformationStatus.Success)
                {
                    return;
                }

                string app = windowInformationResult.WindowInformation.App;

                if (string.IsNullOrWhiteSpace(app))
                {
                    return;
                }

                // This is the last cancellation check. A run cancelled before this point publishes
                // nothing, while one cancelled after it still sends its message.
                if (cancellationToken.IsCancellationRequested)
                {
                    return;
                }

                uint pid = windowInformationResult.WindowInformation.Pid;
                // A zero AppHwnd falls back to the handle that was parsed.
                IntPtr appHwnd = windowInformationResult.WindowInformation.AppHwnd == IntPtr.Zero
                    ? hwnd
                    : windowInformationResult.WindowInformation.AppHwnd;

                // In the default unchecked context the cast keeps only the low 32 bits; for
                // example, a handle of 0x1_0000_0010 becomes 0x10.
                uint hwndUint = (uint)appHwnd.ToInt64();

                _logger.Debug($"App detection. app: {app}, pid: {pid}, hwnd: {appHwnd}");

                _eventManagerService.SendMessage(
                    ForegroundAppChangeMessage.Build(app, pid, hwndUint),
                    ConnectionGroup.Service);
            }
            catch (OperationCanceledException)
            {
                // Expected when a newer focus event replaces this run.
            }
            catch (Exception ex)
            {
                LogDetectionErrorOnce(ex.Message);
            }
        }

        private void LogDetectionErrorOnce(string message)
        {
            // The flag is checked and set under the lock, so only one caller ever proceeds to the
            // warning, which is written outside the lock. Later errors, even with different
            // messages, are dropped for the rest of this object's life.
            lock (_errorLock)
            {
                if (_oneErrorLogged) return;

                _oneErrorLogged = true;
            }

            _logger.Warning("Error detecting active application (only first error per session logged): " + message);
        }

        private static void CancelAndDisposeWhenTaskCompletes(
            CancellationTokenSource cancellationTokenSource,
            Task task)
        {
            // Calling Cancel on an already cancelled source has no further effect, which is why
            // Dispose can call this after its own Cancel.
            cancellationTokenSource.Cancel();

            if (task.IsCompleted)
            {
                cancellationTokenSource.Dispose();
                return;
            }

            // The continuation runs however the task ended. It gets the source as state instead of
            // capturing it, and its own task is discarded.
            _ = task.ContinueWith(
                static (_, state) => ((CancellationTokenSource)state!).Dispose(),
                cancellationTokenSource,
                CancellationToken.None,
                TaskContinuationOptions.ExecuteSynchronously,
                TaskScheduler.Default);
        }
    }
}
