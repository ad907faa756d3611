namespace GG.Database.Entities;

/// <summary>
/// Configuration type constants for Loadout configurations.
/// Config types determine which type of audio application's settings are controlled.
/// </summary>
public static class LoadoutConfigTypes
{
    /// <summary>
    /// Engine configuration.
    /// </summary>
    public const string Engine = "engine";

    /// <summary>
    /// Prism configuration.
    /// </summary>
    public const string Prism = "prism";

    /// <summary>
    /// Sonar configuration.
    /// </summary>
    public const string Sonar = "sonar";
}
