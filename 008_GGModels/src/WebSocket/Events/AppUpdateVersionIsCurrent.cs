/*
 * Builds the version-is-current event. It carries only its name, with null Data.
 */
namespace GG.Models.WebSocket.Events;

public static class AppUpdateVersionIsCurrent
{
    public static readonly string s_appUpdateVersionIsCurrent = "EVENT_APP_UPDATE_VERSION_IS_CURRENT";

    public static WebSocketEvent Build()
        => new WebSocketEvent { Event = s_appUpdateVersionIsCurrent, Data = null };
}
