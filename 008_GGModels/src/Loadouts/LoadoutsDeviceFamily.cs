/*
 * Pairs an id and a name with a DeviceFamily value; deserialization fails unless all three keys
 * are present.
 */
using System.Text.Json.Serialization;

namespace GG.Models.Loadouts;

public sealed record LoadoutsDeviceFamily
{
    [JsonPropertyName("id")]
    public required string Id { get; init; }

    [JsonPropertyName("deviceFamily")]
    public required DeviceFamily DeviceFamily { get; init; }

    [JsonPropertyName("name")]
    public required string Name { get; init; }
}
