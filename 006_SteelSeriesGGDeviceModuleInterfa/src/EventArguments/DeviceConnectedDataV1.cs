using SteelSeries.GG.DeviceModuleInterface.GenericProperties;

namespace SteelSeries.GG.DeviceModuleInterface.EventArguments;

/// <summary>
/// Data for a device connection event.
/// </summary>
public record DeviceConnectedDataV1 : IDeviceConnectedData, IVersionedEventData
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
    /// Version has an internal init, so code outside this library cannot set it in an initializer.
    /// This constructor sets it to 1 for this event shape, and with-expression copies keep that
    /// value.
    /// </summary>
    public DeviceConnectedDataV1()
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

    /// <summary>
    /// Specifies whether the device is in bootloader mode.
    /// </summary>
    public required bool IsBootloader { get; set; }
    
    /// <summary>
    /// Specifies the generic properties supported by this device that can be read.
    /// </summary>
    public required GenericPropertyKey[] ReadProperties { get; set; }
    /// <summary>
    /// Specifies the generic properties supported by this device that can be written to.
    /// </summary>
    public required GenericPropertyKey[] WriteProperties { get; set; }
    /// <summary>
    /// Specifies the generic status properties supported by this device.
    /// </summary>
    public required GenericStatusPropertyKey[] StatusProperties { get; set; }
}
