namespace SteelSeries.GG.DeviceModuleInterface.EventArguments;

/// <summary>
/// Data for a device connection error event.
/// </summary>
public record DeviceConnectionErrorDataV1 : IDeviceConnectionErrorData, IVersionedEventData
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

    /// <summary>
    /// Message
    /// </summary>
    public required string Message { get; init; }

    /// <summary>
    /// Version is set to 1 here because code outside this library cannot set it. Message is
    /// init-only, unlike the other members, so it cannot change after the object is created.
    /// </summary>
    public DeviceConnectionErrorDataV1()
    {
        this.Version = 1;
    }
}
