/*
 * Resolves a window handle to its owning process id and executable path, and returns the outcome
 * as a status-tagged result. GetWindowInformation retries GetApplicationFrameWindowHandleIfFound
 * until that method yields a usable handle. For an ordinary window this is the input itself. For a
 * window of class ApplicationFrameWindow it is an inner CoreWindow child or the GUI thread's
 * focused window. GetApplicationFromHwnd then maps that handle to a process id and image path,
 * using an appx volume resolver and a module snapshot when the path is a \\?\ volume path.
 * Failures become Error, AccessDenied, NotSteelSeriesControlled or Cancelled results instead of
 * exceptions.
 */
using GG.Interop.Services.ProcessManagement;
using GG.Interop.Services.WindowManagement;
using GG.Interop.Services.WindowsUtility;
using GG.Models.AppWindowParser;
using System;
using System.Threading;
using System.Threading.Tasks;
using SteelSeries.GG.Logging;

namespace GG.Services.AppWindowParser;

/// <summary>
/// Parses a window handle to its binary name
/// </summary>
public class AppWindowParserService : IAppWindowParserService
{
    /// <summary>
    /// With the 250 ms retry delay this caps the search at 60 attempts, about 15 seconds. When the
    /// remote GUI-thread path runs it adds 50 ms per attempt, about 18 seconds in all.
    /// </summary>
    private const int MaxRetryCount = 60;
    /// <summary>
    /// Capacity in chars of the buffer given to the image-name query, which writes back through
    /// length how many chars it filled.
    /// </summary>
    private const int MaxPath = 260;
    private static readonly TimeSpan s_applicationDetectRetryDelay = TimeSpan.FromMilliseconds(250);
    private static readonly TimeSpan s_guiThreadPollDelay = TimeSpan.FromMilliseconds(50);

    private readonly GG.Interop.Services.WindowManagement.IWindowManagementService _windowManagementService;
    private readonly GG.Interop.Services.ProcessManagement.IProcessManagementService _processManagementService;
    private readonly GG.Interop.Services.WindowsUtility.IWindowsUtilityService _windowsUtilityService;
    private readonly IAppxVolumePathResolver _appxVolumePathResolver;
    private readonly ILogger _logger;

    public AppWindowParserService(
        GG.Interop.Services.WindowManagement.IWindowManagementService windowManagementService,
        GG.Interop.Services.ProcessManagement.IProcessManagementService processManagementService,
        GG.Interop.Services.WindowsUtility.IWindowsUtilityService windowsUtilityService,
        IAppxVolumePathResolver appxVolumePathResolver,
        ILogger logger)
    {
        // Every dependency is required, so a null argument throws at construction rather than on
        // first use.
        _windowManagementService = windowManagementService ?? throw new ArgumentNullException(nameof(windowManagementService));
        _processManagementService = processManagementService ?? throw new ArgumentNullException(nameof(processManagementService));
        _windowsUtilityService = windowsUtilityService ?? throw new ArgumentNullException(nameof(windowsUtilityService));
        _appxVolumePathResolver = appxVolumePathResolver ?? throw new ArgumentNullException(nameof(appxVolumePathResolver));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    /// A zero handle, or no usable handle within the retry budget, gives NotSteelSeriesControlled.
    /// A failed Win32 call gives Error with its message, and cancellation during a delay gives
    /// Cancelled. Otherwise the status comes from GetApplicationFromHwnd.
    /// </summary>
    public async Task<WindowInformationResult> GetWindowInformation(nint hwnd, CancellationToken cancellationToken)
    {
        if (hwnd == IntPtr.Zero)
        {
            return BuildResult(WindowInformationStatus.NotSteelSeriesControlled, new WindowInformation());
        }

        try
        {
            // Try to get the application window handle
            var (applicationHwnd, errorMessage) = await GetApplicationFrameWindowHandleWithRetry(hwnd, cancellationToken).ConfigureAwait(false);

            if (!string.IsNullOrWhiteSpace(errorMessage))
            {
                return BuildResult(WindowInformationStatus.Error, new WindowInformation { AppHwnd = hwnd }, errorMessage);
            }

            // If we could not find the application window handle, default to this window handle
            if (applicationHwnd == IntPtr.Zero)
            {
                return BuildResult(WindowInformationStatus.NotSteelSeriesControlled, new WindowInformation { AppHwnd = hwnd });
            }

            (string executablePath, uint processId, WindowInformationStatus status, string getAppError) = GetApplicationFromHwnd(applicationHwnd);
            // Pid and App describe the process of the resolved handle, which may be a child of
            // hwnd, while AppHwnd stays the caller's handle.
            return BuildResult(status, new WindowInformation
            {
                App = executablePath,
                Pid = processId,
                AppHwnd = hwnd
            }, getAppError);
        }
        catch (OperationCanceledException)
        {
            // Task.Delay throws TaskCanceledException, a subclass of OperationCanceledException,
            // when the token fires, so cancellation during any retry or poll delay ends here.
            return BuildResult(WindowInformationStatus.Cancelled, new WindowInformation { AppHwnd = hwnd });
        }
    }

    /// <summary>
    /// An error message stops the loop at once and a nonzero handle is returned. A zero handle
    /// without an error means not ready yet, so the loop waits 250 ms and tries again. After
    /// MaxRetryCount misses it returns zero with no error, which the caller maps to
    /// NotSteelSeriesControlled.
    /// </summary>
    private async Task<(IntPtr AppWindowHwnd, string ErrorMessage)> GetApplicationFrameWindowHandleWithRetry(IntPtr hWnd, CancellationToken cancellationToken)
    {
        int retry = 0;
        while (retry < MaxRetryCount)
        {
            (IntPtr appWindowHandle, string errorMessage) = await GetApplicationFrameWindowHandleIfFound(hWnd, cancellationToken).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(errorMessage))
            {
                return (IntPtr.Zero, errorMessage);
            }

            if (appWindowHandle != IntPtr.Zero)
            {
                return (appWindowHandle, string.Empty);
            }

            // Attempts are logged 1-based, so the first miss prints Retry 1.
            _logger.Debug($"Retry {retry+1} to find application window for {hWnd}");
            // Passing the token lets cancellation interrupt the wait instead of running out the
            // whole budget.
            await Task.Delay(s_applicationDetectRetryDelay, cancellationToken).ConfigureAwait(false);
            retry++;
        }

        return (IntPtr.Zero, string.Empty);
    }

    // UWP uses a window called "ApplicationFrameWindow" and defines a more broad window "CoreWindow" inside this frame.
    // The application frame window handle is always the first the GUI will report focus on, but the all windows inside
    // of it will be resized to the same size, making windows seem to overlay each other if you snap. To make them appear
    // to overlay each other we use the child window class-name, to get the window rect for that rect instead.
    private async Task<(IntPtr AppWindowHwnd, string ErrorMessage)> GetApplicationFrameWindowHandleIfFound(IntPtr hWnd, CancellationToken cancellationToken)
    {
        // Compared ordinally, so only an exact, case-sensitive class name matches.
        const string applicationFrameWindowClassName = "ApplicationFrameWindow";

        char[] infoBuffer = new char[1024];
        int infoBufferLength = _windowManagementService.GetClassName(hWnd, infoBuffer);
        // A zero length with last error 0 is treated as a readable window and the input handle is
        // returned as is. A nonzero error becomes a message that ends the retry loop.
        if (infoBufferLength <= 0)
        {
            int lastError = _windowsUtilityService.GetLastWin32Error();
            return lastError == 0
                ? (hWnd, string.Empty)
                : (IntPtr.Zero, $"GetClassName failed with error {lastError}.");
        }

        string windowClassName = new string(infoBuffer, 0, infoBufferLength);
        if (!string.Equals(windowClassName, applicationFrameWindowClassName, StringComparison.Ordinal))
        {
            // Any window whose class is not exactly ApplicationFrameWindow is already the
            // application window, so it is returned on the first attempt.
            return (hWnd, string.Empty);
        }

        // UWP applications run in a hosted GUI thread bound to the ApplicationFrameWindow HWND.
        // When this window is inside the current process we can enumerate its children for CoreWindow.
        if (IsWindowEnumerable(hWnd))
        {
            // The child must differ from the frame. A zero or identical handle falls through to
            // the zero return, and the caller retries.
            IntPtr coreWindowHandle = FindCoreWindowChild(hWnd);
            if (coreWindowHandle != IntPtr.Zero && coreWindowHandle != hWnd)
            {
                return (coreWindowHandle, string.Empty);
            }
        }
        else
        {
            // When the frame is owned by a remote GUI thread, poll its focused child window from there instead.
            await Task.Delay(s_guiThreadPollDelay, cancellationToken).ConfigureAwait(false);

            // Both start at zero and are filled by the GUI-thread query with the active and
            // focused windows.
            IntPtr activeWindow = IntPtr.Zero;
            IntPtr focus = IntPtr.Zero;
            if (!_windowManagementService.TryGetGuiThreadInfo(ref activeWindow, ref focus))
            {
                int lastError = _windowsUtilityService.GetLastWin32Error();
                return (IntPtr.Zero, $"GetGUIThreadInfo failed with error {lastError}.");
            }

            // A focused window counts only when it is nonzero and different from the active
            // window; otherwise the method returns zero and the caller retries.
            if (focus != IntPtr.Zero && focus != activeWindow)
            {
                return (focus, string.Empty);
            }
        }

        // Zero with no error is the not-found-yet signal that the retry loop waits on.
        return (IntPtr.Zero, string.Empty);
    }

    /// <summary>
    /// Reports whether hWnd is among the windows enumerated from a zero parent. The callback
    /// returns false on a match to end the walk early and true to continue, and the captured flag
    /// is read once enumeration finishes.
    /// </summary>
    private bool IsWindowEnumerable(IntPtr hWnd)
    {
        bool enumerable = false;
        _windowManagementService.EnumChildWindows(IntPtr.Zero, childHwnd =>
        {
            if (childHwnd == hWnd)
            {
                enumerable = true;
                return false;
            }

            return true;
        });

        return enumerable;
    }

    /// <summary>
    /// Returns the first child of frameWindow whose class is exactly Windows.UI.Core.CoreWindow, or
    /// zero if there is none. Children whose class name cannot be read are skipped rather than
    /// ending the walk.
    /// </summary>
    private IntPtr FindCoreWindowChild(IntPtr frameWindow)
    {
        const string coreWindowClassCandidate = "Windows.UI.Core.CoreWindow";
        IntPtr coreWindow = IntPtr.Zero;
        _windowManagementService.EnumChildWindows(frameWindow, childHwnd =>
        {
            char[] buffer = new char[1024];
            int classLength = _windowManagementService.GetClassName(childHwnd, buffer);
            if (classLength <= 0)
            {
                return true;
            }

            string childClassName = new string(buffer, 0, classLength);
            if (!string.Equals(childClassName, coreWindowClassCandidate, StringComparison.Ordinal))
            {
                return true;
            }

            coreWindow = childHwnd;
            return false;
        });

        return coreWindow;
    }

    /// <summary>
    /// A zero process id gives Error with the Win32 code. A process that cannot be opened for
    /// limited query gives AccessDenied with an empty message. Once the process is open, its handle
    /// is closed in the finally block on every exit.
    /// </summary>
    private (string Path, uint ProcessId, WindowInformationStatus Status, string ErrorMessage) GetApplicationFromHwnd(IntPtr hWnd)
    {
        uint processId = _windowManagementService.GetWindowThreadProcessId(hWnd);
        if (processId == 0)
        {
            int lastError = _windowsUtilityService.GetLastWin32Error();
            return (string.Empty, 0, WindowInformationStatus.Error, $"GetWindowThreadProcessID failed with error {lastError}.");
        }

        IntPtr processHandle = _processManagementService.OpenProcessForQueryLimitedInformation(processId);
        if (processHandle == IntPtr.Zero)
        {
            return (string.Empty, 0, WindowInformationStatus.AccessDenied, string.Empty);
        }

        try
        {
            char[] filenameBuffer = new char[MaxPath];
            // length goes in as the buffer capacity and comes back as the chars written, which
            // bounds the string built below.
            uint length = (uint)filenameBuffer.Length;
            if (!_processManagementService.TryQueryFullProcessImageName(processHandle, filenameBuffer, ref length))
            {
                int lastError = _windowsUtilityService.GetLastWin32Error();
                return (string.Empty, 0, WindowInformationStatus.Error, $"QueryFullProcessImageName failed with error {lastError}.");
            }

            string imagePath = new string(filenameBuffer, 0, (int)length);
            // For a \\?\ volume path the resolver is tried first, then the first module of a
            // module snapshot. A module lookup error fails the call only when no path came back
            // with it.
            if (imagePath.StartsWith(@"\\?\", StringComparison.Ordinal))
            {
                string? resolvedPath = _appxVolumePathResolver.ResolveVolumePath(imagePath);
                if (string.IsNullOrWhiteSpace(resolvedPath))
                {
                    (string moduleExePath, string moduleErrorMessage) = GetExePathFromModule(processId);
                    if (string.IsNullOrWhiteSpace(moduleExePath) && !string.IsNullOrWhiteSpace(moduleErrorMessage))
                    {
                        return (string.Empty, 0, WindowInformationStatus.Error, moduleErrorMessage);
                    }

                    resolvedPath = moduleExePath;
                }

                // If both fallbacks come back empty, imagePath keeps the volume path and the call
                // still reports Success.
                if (!string.IsNullOrWhiteSpace(resolvedPath))
                {
                    imagePath = resolvedPath;
                }
                else
                {
                    _logger.Debug($"Appx image path could not be read from process {processId} (volume path: {imagePath})");
                }
            }

            return (imagePath, processId, WindowInformationStatus.Success, string.Empty);
        }
        finally
        {
            _processManagementService.CloseHandle(processHandle);
        }
    }

    /// <summary>
    /// Empty strings from an invalid snapshot, or from a failed first-module read with last error
    /// 0, mean no path without an error. Only a nonzero error code produces a message.
    /// </summary>
    private (string ExePath, string ErrorMessage) GetExePathFromModule(uint processId)
    {
        nint snapshotHandle = _processManagementService.CreateModuleSnapshot(processId);
        if (_processManagementService.IsInvalidHandle(snapshotHandle))
        {
            return (string.Empty, string.Empty);
        }

        try
        {
            if (!_processManagementService.TryGetFirstModuleExePath(snapshotHandle, out string exePath))
            {
                int lastError = _windowsUtilityService.GetLastWin32Error();
                return lastError == 0
                    ? (string.Empty, string.Empty)
                    : (string.Empty, $"Module32First failed with error {lastError}.");
            }

            return (exePath, string.Empty);
        }
        finally
        {
            _processManagementService.CloseHandle(snapshotHandle);
        }
    }

    /// <summary>
    /// errorMessage defaults to empty, so results without an error carry "" rather than null.
    /// </summary>
    private static WindowInformationResult BuildResult(WindowInformationStatus status, WindowInformation windowInformation, string errorMessage = "")
    {
        return new WindowInformationResult
        {
            Status = status,
            WindowInformation = windowInformation,
            ErrorMessage = errorMessage
        };
    }
}
