/*
 * Lists the game sources that scanning can discover, and tags each one with a StringValue key. The
 * numeric value also forms the "N_" prefix that AnalyticsGameIds strips from unique ids.
 */
using GG.Models.Attributes;

namespace GG.Models.ApplicationScanning;

public enum ScannerType
{
    [StringValue("none")] None = 0,
    /// <summary>
    /// NoScanner is an alias of None: it shares the value 0 and the key "none".
    /// </summary>
    [StringValue("none")] NoScanner = None,
    [StringValue("steam")] Steam = 1,
    [StringValue("origin")] Origin = 2,
    [StringValue("gog")] GOGGalaxy = 3,
    [StringValue("blizzard")] Blizzard = 4,
    [StringValue("twitch")] Twitch = 5,
    [StringValue("winge")] WindowsGameExplorer = 6,
    [StringValue("riot")] Riot = 7,
    [StringValue("uplay")] UPlay = 8,
    [StringValue("epic")] Epic = 9,
    [StringValue("appx")] AppX = 10,
    [StringValue("minecraft")] Minecraft = 11,
    [StringValue("mtgarena")] MTGArena = 12,
    [StringValue("wargaming")] Wargaming = 13,
    [StringValue("genshinimpact")] GenshinImpact = 14,
    [StringValue("escapefromtarkov")] EscapeFromTarkov = 15,
    [StringValue("ea")] Ea = 16,
    [StringValue("gg")] Gg = 17,
    [StringValue("roblox")] Roblox = 18,
    [StringValue("deltaforce")] DeltaForce = 19,
    [StringValue("wegame")] WeGame = 20,

    /// <summary>
    /// The value -1 lies outside the scanner range. For a game added this way, GetGameId strips
    /// "-1_" and prefixes the id with "-:".
    /// </summary>
    [StringValue("-")] ManuallyAdded = -1 // Do not modify this value
    // Don't create new scannertype if the app was not discorvered by a scanning service
}
