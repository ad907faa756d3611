/*
 * Builds the analytics event for an added custom QuickSet profile, with its name, its type and a
 * custom-profile total supplied by the caller.
 */
namespace GG.Models.AnalyticsEvents;

public class QuickSetCustomProfileAddedEvent : AnalyticsEvent
{
    public QuickSetCustomProfileAddedEvent(string profileName, string profileType, int totalCustomProfiles)
        : base("Quickset Custom Profile Added")
    {
        Properties["profile_name"] = profileName;
        Properties["profile_type"] = profileType;
        Properties["total_custom_profiles"] = totalCustomProfiles;
    }
}
