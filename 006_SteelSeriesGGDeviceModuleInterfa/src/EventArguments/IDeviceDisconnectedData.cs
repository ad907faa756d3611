/*
 * Marker for device-disconnected event data, versioned through IVersionedEventData with no own
 * members.
 */
namespace SteelSeries.GG.DeviceModuleInterface.EventArguments;

public interface IDeviceDisconnectedData : IVersionedEventData
{
}
