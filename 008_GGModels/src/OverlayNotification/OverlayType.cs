/*
 * Lists overlay kinds; FireAndForget and Regular both alias Notification (0).
 */
namespace GG.Models.OverlayNotification;

public enum OverlayType
{
    Notification,
    Reminder,
    Alert,
    VolumeMute,
    FireAndForget = Notification,
    Regular = Notification
}
