using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace GG.Models.Loadouts;

/// <summary>
/// Payload used to update the device list for a module.
/// </summary>
public sealed record UpdateDevicesPayloadV1()
{
    /// <summary>
    /// Gets the version of the payload schema.
    /// </summary>
    [JsonPropertyName("version")]
    public int Version { get; init; }

    /// <summary>
    /// Gets or sets the list of devices.
    /// </summary>
    [JsonPropertyName("devices")]
    public IReadOnlyList<LoadoutDeviceNoStatus> Devices { get; init; } = [];

    /// <summary>
    /// Gets or sets the name of the application making the call.
    /// </summary>
    [JsonPropertyName("appName")]
    public string AppName { get; init; } = string.Empty;
}
