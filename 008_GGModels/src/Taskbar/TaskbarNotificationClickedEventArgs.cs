namespace GG.Models.Taskbar;

/// <summary>
/// A click on a tray notification, with the action the notification was shown with.
/// </summary>
public class TaskbarNotificationClickedEventArgs(TaskBarOnClickMode mode) : EventArgs
{
    public TaskBarOnClickMode Mode { get; } = mode;
}
