/*
 * Common shape for event payloads: the device name and a read-only version number.
 */
namespace SteelSeries.GG.DeviceModuleInterface.EventArguments;

public interface IVersionedEventData
{
    string DeviceName { get; set; }

    int Version { get; }
}
