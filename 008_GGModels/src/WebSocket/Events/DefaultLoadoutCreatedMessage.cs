/*
 * Builds the default-loadout-created event, which carries only its name and a null Data payload.
 */
namespace GG.Models.WebSocket.Events;

public static class DefaultLoadoutCreatedMessage
{
	public static readonly string s_defaultLoadoutCreated = "EVENT_DEFAULT_LOADOUT_CREATED";

	public static WebSocketEvent Build()
		=> new WebSocketEvent() { Event = s_defaultLoadoutCreated, Data = null };
}
