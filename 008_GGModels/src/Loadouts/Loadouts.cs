/*
 * Defines lowercase string constants for binding kinds, config kinds and switch kinds.
 * QuickSetProfileSwitchedEvent compares switchType to SwitchTypes.Automatic with ==, which is an
 * exact, case-sensitive match.
 */
namespace GG.Models.Loadouts;

public static class LoadoutsBindingTypes
{
    public const string Game = "game";
    public const string Custom = "custom";
}

public static class LoadoutsConfigTypes
{
    public const string Engine = "engine";
    public const string Prism = "prism";
    public const string Sonar = "sonar";
}

public static class SwitchTypes
{
    public const string Manual = "manual";
    public const string Automatic = "automatic";
    public const string Shortcut = "shortcut";
}
