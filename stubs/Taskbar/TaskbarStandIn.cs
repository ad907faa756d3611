// Linux stand-in for the tray icon (ITaskbarService; the Windows notification area, not in the repo): a notification is
// printed on the standard output as "tray notification: <title> | <text> | <click mode>", and each line read on the
// standard input is the user's click on the last notification, handed on with its click mode to
// ITaskbarNotificationClickService.OnClick, as the tray reports clicks. Not used on Windows.
using GG.Models.Taskbar;

namespace GG.Services.Taskbar;

public sealed class TaskbarStandIn : ITaskbarService
{
    private readonly ITaskbarNotificationClickService _taskbarNotificationClickService;
    private TaskBarOnClickMode? _lastMode;

    public TaskbarStandIn(ITaskbarNotificationClickService taskbarNotificationClickService)
    {
        _taskbarNotificationClickService = taskbarNotificationClickService;
        new Thread(ReadClicks) { IsBackground = true, Name = "tray clicks" }.Start();
    }

    public void DisplayNotification(string title, string text, TaskBarOnClickMode onClickMode)
    {
        _lastMode = onClickMode;
        Console.WriteLine($"tray notification: {title} | {text} | {onClickMode}");
    }

    private void ReadClicks()
    {
        while (Console.In.ReadLine() is not null)
        {
            if (_lastMode is { } mode)
            {
                _taskbarNotificationClickService.OnClick((int)mode);
            }
        }
    }
}
