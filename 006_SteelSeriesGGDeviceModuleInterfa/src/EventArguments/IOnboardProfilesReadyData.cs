/*
 * Marker for onboard-profiles-ready event data, versioned through IVersionedEventData with no own
 * members.
 */
namespace SteelSeries.GG.DeviceModuleInterface.EventArguments;

public interface IOnboardProfilesReadyData : IVersionedEventData
{
}
