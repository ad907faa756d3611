using System.Text.Json.Serialization;

namespace GG.Models.WebSocket.Events;

/// <summary>
/// The payload of the four device-module events: the module and its engine id (null when the
/// manifest gives none).
/// </summary>
public sealed record DeviceModuleData
{
    [JsonPropertyName("moduleId")] public required string ModuleId { get; init; }

    [JsonPropertyName("engineId")] public int? EngineId { get; init; }
}
