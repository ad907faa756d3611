namespace GG.Models.SubApps.Engine;

/// <summary>
/// The engine sub-app's loadout routes, relative to its base address.
/// </summary>
public static class EngineRoutes
{
    public static string LoadoutsConfigDuplicationUri(string configId) => $"/v2/loadouts/configs/{Uri.EscapeDataString(configId)}/duplicate";

    public static string LoadoutsConfigsCreatedFromProfileUri(string loadoutId) => $"/v1/loadouts/{Uri.EscapeDataString(loadoutId)}/configs";
}
