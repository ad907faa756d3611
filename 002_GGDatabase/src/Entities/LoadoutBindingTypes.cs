namespace GG.Database.Entities;

/// <summary>
/// Binding type constants for Loadout bindings.
/// Binding types determine how a loadout is associated with applications or games.
/// </summary>
public static class LoadoutBindingTypes
{
    /// <summary>
    /// Game binding - associates the loadout with a game.
    /// </summary>
    public const string Game = "game";

    /// <summary>
    /// Custom binding - associates the loadout with a custom application.
    /// </summary>
    public const string Custom = "custom";
}
