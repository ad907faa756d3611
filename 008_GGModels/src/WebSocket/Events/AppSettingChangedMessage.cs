using System.Text.Json.Serialization;

namespace GG.Models.WebSocket.Events;

public static class AppSettingChangedMessage
{
    public static readonly string s_appSettingChanged = "EVENT_APP_SETTING_CHANGED";

    public static WebSocketEvent Build(string key, object value)
        => new WebSocketEvent
        {
            Event = s_appSettingChanged,
            Data = new AppSettingChangedData { Key = key, Value = value }
        };

    /// <summary>
    /// Value is typed as object, so it serializes as its runtime type (a bool as true or false).
    /// </summary>
    public sealed record AppSettingChangedData
    {
        [JsonPropertyName("key")] public required string Key { get; init; }

        [JsonPropertyName("value")] public required object Value { get; init; }
    }
}
