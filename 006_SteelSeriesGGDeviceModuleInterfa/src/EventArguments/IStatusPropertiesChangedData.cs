/*
 * Marker for status-properties-changed event data, versioned through IVersionedEventData with no
 * own members.
 */
namespace SteelSeries.GG.DeviceModuleInterface.EventArguments;

public interface IStatusPropertiesChangedData : IVersionedEventData
{
}
