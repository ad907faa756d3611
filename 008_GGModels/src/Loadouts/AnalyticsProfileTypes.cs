/*
 * Capitalized profile type labels, unlike the lowercase binding and switch strings in Loadouts.
 */
namespace GG.Models.Loadouts;

public static class AnalyticsProfileTypes
{
    public const string Default = "Default";
    public const string Game = "Game";
    public const string Custom = "Custom";
    public const string Virtual = "Virtual";
    public const string Unknown = "Unknown";
}
