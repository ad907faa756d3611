/*
 * Describes a device with id, product, naming and display fields mapped to camelCase JSON keys,
 * and has no status field. Every setter is init-only, so values are fixed once the object is
 * built.
 */
using System.Text.Json.Serialization;

namespace GG.Models.Loadouts;

public sealed record LoadoutDeviceNoStatus
{
    [JsonPropertyName("id")]
    public int Id { get; init; }

    [JsonPropertyName("productId")]
    public int ProductId { get; init; }

    [JsonPropertyName("name")]
    public string Name { get; init; } = string.Empty;

    [JsonPropertyName("fullName")]
    public string FullName { get; init; } = string.Empty;

    [JsonPropertyName("displayName")]
    public string DisplayName { get; init; } = string.Empty;

    /// <summary>
    /// The JSON key is type, not deviceType, and the value is a raw integer; its readable name
    /// travels separately in DeviceTypeName.
    /// </summary>
    [JsonPropertyName("type")]
    public int DeviceType { get; init; }

    [JsonPropertyName("deviceTypeName")]
    public string DeviceTypeName { get; init; } = string.Empty;

    [JsonPropertyName("hideDeviceCard")]
    public bool HideDeviceCard { get; init; }

    [JsonPropertyName("childDeviceName")]
    public string ChildDeviceName { get; init; } = string.Empty;

    /// <summary>
    /// Keeps default(DateTimeOffset) when the key is absent from the JSON.
    /// </summary>
    [JsonPropertyName("firstConnectionTime")]
    public DateTimeOffset FirstConnectionTime { get; init; }
}
