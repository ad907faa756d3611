/*
 * Builds the "Game Played Today" analytics event, which names the game by its raw unique id and
 * also by a storefront-qualified game_id.
 */
using GG.Models.ApplicationScanning;
using GG.Models.Extensions;

namespace GG.Models.AnalyticsEvents;

public class GamePlayedTodayEvent : AnalyticsEvent
{
    public GamePlayedTodayEvent(string gameName, string gameUniqueId, ScannerType storefrontId)
        : base("Game Played Today")
    {
        // For example, Steam with "1_730" drops the "1_" prefix and yields "steam:730".
        Properties["game_id"] = AnalyticsGameIds.GetGameId(storefrontId, gameUniqueId);
        Properties["game_unique_id"] = gameUniqueId;
        Properties["game_name"] = gameName;
        Properties["storefront_key"] = storefrontId.StringValue();
        Properties["storefront_id"] = (int)storefrontId;
    }
}
