/*
 * Builds the update-download progress event, whose data holds one integer serialized as progress.
 * Build passes the value through with no range check.
 */
using System.Text.Json.Serialization;

namespace GG.Models.WebSocket.Events;

public static class AppUpdateDownloadProgress
{
    public static readonly string s_appUpdateDownloadProgress = "EVENT_APP_UPDATE_DOWNLOAD_PROGRESS";

    public static WebSocketEvent Build(int progress)
        => new WebSocketEvent { Event = s_appUpdateDownloadProgress, Data = new AppUpdateDownloadProgressData { Progress = progress } };

    public sealed record AppUpdateDownloadProgressData
    {
        [JsonPropertyName("progress")] public int Progress { get; init; }
    }
}
