using System.Text.Json.Serialization;

namespace GG.Models.Eventing;

/// <summary>
/// An event on the event bus: its name and its payload, sent as {"event":…,"data":…}.
/// </summary>
public class EventMessage
{
    [JsonPropertyName("event")]
    public string Event { get; set; } = string.Empty;

    [JsonPropertyName("data")]
    public object? Data { get; set; }
}
