/*
 * Builds the update-validation error event. Like the download error event, its data carries only
 * an errorCount, but it goes out under a different event name.
 */
using System.Text.Json.Serialization;

namespace GG.Models.WebSocket.Events;

public static class AppUpdateValidationError
{
    public static readonly string s_appUpdateValidationError = "EVENT_APP_UPDATE_VALIDATION_ERROR";

    public static WebSocketEvent Build(int errorCount)
        => new WebSocketEvent { Event = s_appUpdateValidationError, Data = new AppUpdateValidationErrorData { ErrorCount = errorCount } };

    public sealed record AppUpdateValidationErrorData
    {
        [JsonPropertyName("errorCount")] public int ErrorCount { get; init; }
    }
}
