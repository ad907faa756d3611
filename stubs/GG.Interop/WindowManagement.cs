// Stand-in for GG.Interop's window management service (user32 GetClassNameW, GetGUIThreadInfo,
// EnumChildWindows, GetWindowThreadProcessId, IsWindowVisible/cloaking, GetForegroundWindow).
// Declarations only: the members 005 calls.
namespace GG.Interop.Services.WindowManagement;

public interface IWindowManagementService
{
    /// <summary>Writes the window's class name into buffer; returns its length, 0 on failure.</summary>
    int GetClassName(nint hwnd, char[] buffer);

    /// <summary>The active and focused windows of the foreground GUI thread.</summary>
    bool TryGetGuiThreadInfo(ref nint activeWindow, ref nint focusWindow);

    /// <summary>Calls callback for each child of parent (0: each top-level window) until it returns false.</summary>
    void EnumChildWindows(nint parent, Func<nint, bool> callback);

    /// <summary>The id of the process that owns the window, 0 on failure.</summary>
    uint GetWindowThreadProcessId(nint hwnd);

    bool IsWindowReallyVisible(nint hwnd);

    nint GetForegroundWindow();
}
