using System.Text.Json.Serialization;

namespace GG.Models.WebSocket.Events;

public static class AppsTrayEnableChangedMessage
{
	/// <summary>
	/// The field name differs from the event it names, but the string sent is the tray-enable
	/// event.
	/// </summary>
	public static readonly string s_pinnableTabChanged = "EVENT_APPS_TRAY_ENABLE_CHANGED";

	public static WebSocketEvent Build( bool enabled )
		=> new WebSocketEvent()
		{
			Event = s_pinnableTabChanged
			,
			Data = new AppsTrayEnableChangedData()
			{
				isEnabled = enabled
			}
		};

	internal sealed record AppsTrayEnableChangedData
	{
		/// <summary>
		/// Fixes the wire name to "isEnabled" regardless of the property name.
		/// </summary>
		[JsonPropertyName( "isEnabled" )]
		public required bool isEnabled { get; set; }
	}
}
