using GG.Models.ApplicationScanning;
using GG.Models.Extensions;

namespace GG.Models.AnalyticsEvents;

/// <summary>
/// Builds canonical <c>game_id</c> values for analytics properties: storefront key plus the unscoped unique id.
/// </summary>
public static class AnalyticsGameIds
{
    /// <summary>
    /// The match is ordinal and case-sensitive.
    /// </summary>
    public static string GetGameId(ScannerType storefrontId, string uniqueId)
    {
        // Strips a leading "<numeric storefront>_" scope so the same game gives one id; for Steam,
        // "1_730" becomes "steam:730" and a bare "730" also becomes "steam:730".
        var prefix = $"{(int)storefrontId}_";
        var idPart = uniqueId.StartsWith(prefix, StringComparison.Ordinal) ? uniqueId[prefix.Length..] : uniqueId;
        return $"{storefrontId.StringValue()}:{idPart}";
    }
}
