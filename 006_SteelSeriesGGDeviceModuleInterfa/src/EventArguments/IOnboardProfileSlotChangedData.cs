/*
 * Marker for onboard-profile-slot-changed event data, versioned through IVersionedEventData with
 * no own members.
 */
namespace SteelSeries.GG.DeviceModuleInterface.EventArguments;

public interface IOnboardProfileSlotChangedData : IVersionedEventData
{
}
