using GG.Models.Taskbar;

namespace GG.Services.Taskbar;

/// <summary>
/// The tray icon: shows a notification whose click is reported with onClickMode.
/// </summary>
public interface ITaskbarService
{
    void DisplayNotification(string title, string text, TaskBarOnClickMode onClickMode);
}
