// Linux stand-in for the Windows desktop behind GG.Interop's window management service (user32 GetClassNameW,
// GetGUIThreadInfo, EnumChildWindows, GetWindowThreadProcessId, IsWindowVisible, GetForegroundWindow) and its
// foreground-window hook (SetWinEventHook with EVENT_SYSTEM_FOREGROUND). The windows come from a JSON file
// (DesktopDescription); when the file changes so that another top-level window holds the focus, FocusWindowChanged
// is raised with that window. Not used on Windows.
using System.Text.Json;
using GG.Interop.Services.WindowEvents;
using static GG.Interop.Services.WindowsUtility.WindowsUtilityStandIn;

namespace GG.Interop.Services.WindowManagement;

/// <summary>The desktop: its top-level windows and the window that has the keyboard focus (0: none).</summary>
public record DesktopDescription(long Focus, List<WindowDescription>? Windows);

/// <summary>A window: its handle, class name, owning process, visibility and child windows.</summary>
public record WindowDescription(long Hwnd, string ClassName = "", uint Pid = 0, bool Visible = true, List<WindowDescription>? Children = null);

public sealed class DesktopStandIn : IWindowManagementService, IFocusWindowEventsService, IDisposable
{
    private const int ERROR_INVALID_WINDOW_HANDLE = 1400;

    private static readonly JsonSerializerOptions s_jsonOptions = new(JsonSerializerDefaults.Web);

    private readonly string _desktopFile;
    private readonly FileSystemWatcher _watcher;
    private readonly object _reloadLock = new();
    private volatile Desktop _desktop;

    public event EventHandler<FocusWindowChangedEventArgs>? FocusWindowChanged;

    /// <summary>
    /// Reads the desktop from <paramref name="desktopFile"/> and watches it for changes.
    /// </summary>
    public DesktopStandIn(string desktopFile)
    {
        _desktopFile = Path.GetFullPath(desktopFile);
        _desktop = ReadDesktopFile();
        _watcher = new FileSystemWatcher(Path.GetDirectoryName(_desktopFile)!, Path.GetFileName(_desktopFile));
        _watcher.Changed += (_, _) => Reload();
        _watcher.Created += (_, _) => Reload();
        _watcher.Renamed += (_, _) => Reload();
        _watcher.EnableRaisingEvents = true;
    }

    public void Dispose()
    {
        _watcher.Dispose();
    }

    public int GetClassName(nint hwnd, char[] buffer)
    {
        if (!_desktop.Windows.TryGetValue(hwnd, out WindowDescription? window))
        {
            return SetLastError(ERROR_INVALID_WINDOW_HANDLE, 0);
        }

        // The name is cut to leave room for the terminating null.
        int length = Math.Min(window.ClassName.Length, buffer.Length - 1);
        window.ClassName.CopyTo(0, buffer, 0, length);
        return SetLastError(0, length);
    }

    public bool TryGetGuiThreadInfo(ref nint activeWindow, ref nint focusWindow)
    {
        Desktop desktop = _desktop;
        focusWindow = desktop.Windows.ContainsKey((nint)desktop.Description.Focus) ? (nint)desktop.Description.Focus : 0;
        activeWindow = desktop.TopLevelOf(focusWindow);
        return SetLastError(0, true);
    }

    public void EnumChildWindows(nint parent, Func<nint, bool> callback)
    {
        Desktop desktop = _desktop;
        if (parent == 0)
        {
            Enumerate(desktop.Description.Windows ?? [], callback, recurse: false);
        }
        else if (desktop.Windows.TryGetValue(parent, out WindowDescription? window))
        {
            // Like the Windows call, children of children are enumerated too.
            Enumerate(window.Children ?? [], callback, recurse: true);
        }
        else
        {
            SetLastError(ERROR_INVALID_WINDOW_HANDLE, 0);
        }
    }

    public uint GetWindowThreadProcessId(nint hwnd)
        => _desktop.Windows.TryGetValue(hwnd, out WindowDescription? window)
            ? SetLastError(0, window.Pid)
            : SetLastError(ERROR_INVALID_WINDOW_HANDLE, 0u);

    public bool IsWindowReallyVisible(nint hwnd)
    {
        // A window shows only while it and each window it sits in are visible.
        Desktop desktop = _desktop;
        for (; hwnd != 0; hwnd = desktop.Parents.GetValueOrDefault(hwnd))
        {
            if (!desktop.Windows.TryGetValue(hwnd, out WindowDescription? window) || !window.Visible)
            {
                return false;
            }
        }

        return true;
    }

    public nint GetForegroundWindow()
    {
        Desktop desktop = _desktop;
        return desktop.TopLevelOf((nint)desktop.Description.Focus);
    }

    private static bool Enumerate(List<WindowDescription> windows, Func<nint, bool> callback, bool recurse)
    {
        foreach (WindowDescription window in windows)
        {
            if (!callback((nint)window.Hwnd) || (recurse && !Enumerate(window.Children ?? [], callback, recurse)))
            {
                return false;
            }
        }

        return true;
    }

    private Desktop ReadDesktopFile()
    {
        DesktopDescription? description = File.Exists(_desktopFile)
            ? JsonSerializer.Deserialize<DesktopDescription>(File.ReadAllText(_desktopFile), s_jsonOptions)
            : null;
        return new Desktop(description ?? new DesktopDescription(0, []));
    }

    private void Reload()
    {
        lock (_reloadLock)
        {
            nint foregroundWindow = GetForegroundWindow();
            try
            {
                _desktop = ReadDesktopFile();
            }
            catch (Exception ex) when (ex is IOException or JsonException)
            {
                // The file is being written or is not valid yet; the watcher reports it again once it changes.
                return;
            }

            nint newForegroundWindow = GetForegroundWindow();
            if (newForegroundWindow != foregroundWindow)
            {
                FocusWindowChanged?.Invoke(this, new FocusWindowChangedEventArgs(newForegroundWindow));
            }
        }
    }

    /// <summary>A desktop read from the file, with each window by its handle and each child's parent.</summary>
    private sealed class Desktop
    {
        public Desktop(DesktopDescription description)
        {
            Description = description;
            Add(description.Windows ?? [], 0);
        }

        public DesktopDescription Description { get; }
        public Dictionary<nint, WindowDescription> Windows { get; } = new();
        public Dictionary<nint, nint> Parents { get; } = new();

        /// <summary>The top-level window that holds <paramref name="hwnd"/>, 0 when it is not a window.</summary>
        public nint TopLevelOf(nint hwnd)
        {
            if (!Windows.ContainsKey(hwnd))
            {
                return 0;
            }

            while (Parents.TryGetValue(hwnd, out nint parent) && parent != 0)
            {
                hwnd = parent;
            }

            return hwnd;
        }

        private void Add(List<WindowDescription> windows, nint parent)
        {
            foreach (WindowDescription window in windows)
            {
                Windows[(nint)window.Hwnd] = window;
                Parents[(nint)window.Hwnd] = parent;
                Add(window.Children ?? [], (nint)window.Hwnd);
            }
        }
    }
}
