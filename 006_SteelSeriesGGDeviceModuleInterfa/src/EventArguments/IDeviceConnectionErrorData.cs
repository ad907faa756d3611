/*
 * Marker for device-connection-error event data, versioned through IVersionedEventData with no own
 * members.
 */
namespace SteelSeries.GG.DeviceModuleInterface.EventArguments;

public interface IDeviceConnectionErrorData : IVersionedEventData
{
}
