/*
 * Builds the "QuickSet Profile Added" analytics event from the profile's name and type, plus
 * profile and scanned-game counts supplied by the caller.
 */
using GG.Models.ApplicationScanning;

namespace GG.Models.AnalyticsEvents;

public class QuickSetProfileAddedEvent : AnalyticsEvent
{
    public QuickSetProfileAddedEvent(string profileName, string profileType, int totalProfiles,
        int totalScannedGames)
        : base("QuickSet Profile Added")
    {
        Properties["profile_name"] = profileName;
        Properties["total_profiles"] = totalProfiles;
        Properties["total_scanned_games"] = totalScannedGames;
        Properties["profile_type"] = profileType;
    }
}
