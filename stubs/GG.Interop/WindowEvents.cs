// Stand-in for GG.Interop's window events (a foreground-window hook, SetWinEventHook with
// EVENT_SYSTEM_FOREGROUND). Declarations only: the members 005 calls.
namespace GG.Interop.Services.WindowEvents;

public interface IFocusWindowEventsService
{
    event EventHandler<FocusWindowChangedEventArgs> FocusWindowChanged;
}

public class FocusWindowChangedEventArgs : EventArgs
{
    public FocusWindowChangedEventArgs(nint hwnd)
    {
        Hwnd = hwnd;
    }

    /// <summary>The window that received the focus.</summary>
    public nint Hwnd { get; }
}
