/*
 * Turns a new apps tray enabled flag into a WebSocketEvent whose payload is an
 * AppsTrayEnableChangedData object, serialized under the key isEnabled.
 */
using System.Text.Json.Serialization;

namespace GG.Models.WebSocket.Events;

public static class AppsTrayEnableChangedMessage
{
	public static readonly string s_appsTrayEnableChanged = "EVENT_APPS_TRAY_ENABLE_CHANGED";

	public static WebSocketEvent Build( bool enabled )
		=> new WebSocketEvent()
		{
			Event = s_appsTrayEnableChanged
			,
			Data = new AppsTrayEnableChangedData()
			{
				IsEnabled = enabled
			}
		};

	internal sealed record AppsTrayEnableChangedData
	{
		[JsonPropertyName( "isEnabled" )]
		public required bool IsEnabled { get; set; }
	}
}
