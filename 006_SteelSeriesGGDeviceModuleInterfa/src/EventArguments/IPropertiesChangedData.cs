/*
 * Marker for properties-changed event data, versioned through IVersionedEventData with no members
 * of its own.
 */
namespace SteelSeries.GG.DeviceModuleInterface.EventArguments;

public interface IPropertiesChangedData : IVersionedEventData
{
}
