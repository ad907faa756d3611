/*
 * Holds just the event name for disabling a sub-app.
 */
namespace GG.Models.WebSocket.Events;

public static class SubAppDisableMessage
{
    public static readonly string s_subAppDisable = "EVENT_SUB_APP_DISABLE";
}
