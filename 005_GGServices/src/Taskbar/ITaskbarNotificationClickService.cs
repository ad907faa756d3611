/*
 * Declares the Clicked event and an OnClick entry point taking an integer click mode.
 */
using GG.Models.Taskbar;

namespace GG.Services.Taskbar;

public interface ITaskbarNotificationClickService
{
    event EventHandler<TaskbarNotificationClickedEventArgs>? Clicked;

    void OnClick(int onClickMode);
}
