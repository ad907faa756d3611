/*
 * Builds the "QuickSet Profile Deleted" analytics event with the same four property keys as
 * QuickSetProfileAddedEvent, so the added and deleted events have the same shape.
 */
using GG.Models.ApplicationScanning;

namespace GG.Models.AnalyticsEvents;

public class QuickSetProfileDeletedEvent : AnalyticsEvent
{
    public QuickSetProfileDeletedEvent(string profileName, string profileType, int totalProfiles,
        int totalScannedGames)
        : base("QuickSet Profile Deleted")
    {
        Properties["profile_name"] = profileName;
        Properties["profile_type"] = profileType;
        Properties["total_profiles"] = totalProfiles;
        Properties["total_scanned_games"] = totalScannedGames;
    }
}
