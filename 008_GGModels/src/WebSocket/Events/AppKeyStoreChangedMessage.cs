/*
 * Builds a WebSocketEvent tagged with the keystore-changed name, carrying the given
 * AppKeyStoreData entry unchanged as its payload.
 */
using GG.Models.AppKeyStore;

// ReSharper disable once CheckNamespace
namespace GG.Models.WebSocket.Events;
public static class AppKeyStoreChangedMessage
{
	public static readonly string s_appKeyStoreChanged = "EVENT_APP_KEYSTORE_CHANGED";

	public static WebSocketEvent Build( AppKeyStoreData entry )
		=> new WebSocketEvent
		{
			Event = s_appKeyStoreChanged
			,
			Data = entry
		};
}
