using System.Text.Json.Serialization;

namespace GG.Models.DeviceConnection;

public sealed record DevicePreConnectData
{
    /// <summary>
    /// Parameterless constructor lets System.Text.Json create instances before setting init
    /// properties.
    /// </summary>
    public DevicePreConnectData()
    {
    }
    
    /// <summary>
    /// The Device ID of the newly connected or disconnected device
    /// </summary>
    [JsonPropertyName("deviceId")] 
    public int DeviceId { get; init; }

    /// <summary>
    /// The model name of the newly connected or disconnected device
    /// </summary>
    [JsonPropertyName("deviceName")]
    public string DeviceName { get; init; } = string.Empty;
}
