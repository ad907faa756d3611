/*
 * Builds the "QuickSet Profile Switched" analytics event. The profile name, switch type and
 * profile type are always set, and game properties are added only when the switch is automatic.
 */
using GG.Models.ApplicationScanning;
using GG.Models.Loadouts;

namespace GG.Models.AnalyticsEvents;

public class QuickSetProfileSwitchedEvent : AnalyticsEvent
{
    public QuickSetProfileSwitchedEvent(
        string profileName,
        string switchType,
        string profileType,
        string gameName = "",
        string gameUniqueId = "",
        ScannerType storefrontId = ScannerType.None
    ) : base("QuickSet Profile Switched")
    {
        Properties["profile_name"] = profileName;
        Properties["switch_type"] = switchType;
        Properties["profile_type"] = profileType;

        // If the switch is automatic, add game properties as well.
        if (switchType == SwitchTypes.Automatic)
        {
            // If an automatic switch has no game id or no storefront, all three game fields are
            // set to the literal "Default". The constructor then returns before GetGameId runs.
            if (string.IsNullOrEmpty(gameUniqueId) || storefrontId == ScannerType.None)
            {
                Properties["game_id"] = "Default";
                Properties["game_unique_id"] = "Default";
                Properties["game_name"] = "Default";
                return;
            }

            Properties["game_id"] = AnalyticsGameIds.GetGameId(storefrontId, gameUniqueId);
            Properties["game_unique_id"] = gameUniqueId;
            Properties["game_name"] = gameName;
        }
    }
}
