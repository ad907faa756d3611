namespace SteelSeries.GG.DeviceModuleInterface.EventArguments;

/// <summary>
/// Data for a device disconnection event.
/// </summary>
public record DeviceDisconnectedDataV1 : IDeviceDisconnectedData, IVersionedEventData
{
    /// <summary>
    /// Device's name.
    /// </summary>
    public required string DeviceName { get; set; }
    
    /// <summary>
    /// Version of the device connection event identifier
    /// </summary>
    public int Version { get; internal init; }

    /// <summary>
    /// Version is set to 1 here because its init accessor is internal to this library.
    /// </summary>
    public DeviceDisconnectedDataV1()
    {
        this.Version = 1;
    }

    /// <summary>
    /// Device's unique id.
    /// </summary>
    public required uint DeviceId { get; set; }

    /// <summary>
    /// Device's vendor id.
    /// </summary>
    public required uint Vid { get; set; }

    /// <summary>
    /// Device's product id.
    /// </summary>
    public required uint Pid { get; set; }
}
