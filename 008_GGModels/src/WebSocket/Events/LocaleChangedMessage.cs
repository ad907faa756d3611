/*
 * Builds the locale-changed event, which carries only its name and no data.
 */
namespace GG.Models.WebSocket.Events;

public static class LocaleChangedMessage
{
    public static readonly string s_localeChanged = "EVENT_LOCALE_CHANGED";

    public static WebSocketEvent Build()
        => new WebSocketEvent { Event = s_localeChanged, Data = null };
}
