/*
 * Builds the download-ready event, which carries its name and null Data.
 */
namespace GG.Models.WebSocket.Events;

public static class AppUpdateDownloadReady
{
    public static readonly string s_appUpdateDownloadReady = "EVENT_APP_UPDATE_DOWNLOAD_READY";

    public static WebSocketEvent Build()
        => new WebSocketEvent { Event = s_appUpdateDownloadReady, Data = null };
}
