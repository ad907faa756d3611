// ReSharper disable once CheckNamespace
namespace GG.Models.WebSocket.Events;
public static class AppUpdateInstallStarted
{
	private static readonly string s_appUpdateInstallStarted = "EVENT_APP_UPDATE_INSTALL_STARTED";

	/// <summary>
	/// Signals only that the install started: the event carries its name and a null Data payload.
	/// </summary>
	public static WebSocketEvent Build()
		=> new WebSocketEvent
		{
			Event = s_appUpdateInstallStarted
			,
			Data = null
		};
}
