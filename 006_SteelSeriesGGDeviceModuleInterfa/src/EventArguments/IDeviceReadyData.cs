/*
 * Marker for device-ready event data, versioned through IVersionedEventData with no members of its
 * own.
 */
namespace SteelSeries.GG.DeviceModuleInterface.EventArguments;

public interface IDeviceReadyData : IVersionedEventData
{
}
