/*
 * Builds the event reporting a failed update download. The event carries its name plus data
 * holding one integer count, serialized as errorCount.
 */
using System.Text.Json.Serialization;

namespace GG.Models.WebSocket.Events;

public static class AppUpdateDownloadError
{
    public static readonly string s_appUpdateDownloadError = "EVENT_APP_UPDATE_DOWNLOAD_ERROR";

    public static WebSocketEvent Build(int errorCount)
        => new WebSocketEvent { Event = s_appUpdateDownloadError, Data = new AppUpdateDownloadErrorData { ErrorCount = errorCount } };

    public sealed record AppUpdateDownloadErrorData
    {
        [JsonPropertyName("errorCount")] public int ErrorCount { get; init; }
    }
}
