/*
 * Gathers fixed loadout identifiers: a string id for the virtual loadout and five GUIDs, one per
 * shortcut action.
 */
namespace GG.Models.Loadouts;

public static class LoadoutsConstants
{
    public const string VirtualLoadoutId = "virtualLoadout";

    /// <summary>
    /// Parsed once during static initialization; a malformed literal would throw on first use of
    /// the class.
    /// </summary>
    public static readonly Guid SubAppActionIdShortcut1 = Guid.Parse("e7cbbeb9-394a-403f-91db-c97ed7d73f02");
    public static readonly Guid SubAppActionIdShortcut2 = Guid.Parse("542886c7-8508-42bd-90da-9a21780c9c7e");
    public static readonly Guid SubAppActionIdShortcut3 = Guid.Parse("1f0ec60d-fe11-4794-882b-b51b826a8285");
    public static readonly Guid SubAppActionIdShortcut4 = Guid.Parse("0d146a40-e142-4a5b-99e3-7b9e7d0bd59d");
    public static readonly Guid SubAppActionIdShortcut5 = Guid.Parse("2d7bb719-f177-4168-9e18-c08bb21c4795");
}
