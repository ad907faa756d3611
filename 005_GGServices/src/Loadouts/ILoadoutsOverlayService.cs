/*
 * Declares registering the loadout overlays and asynchronously showing the deployed-loadout
 * overlay.
 */
namespace GG.Services.Loadouts
{
    public interface ILoadoutsOverlayService
    {
        void RegisterLoadoutsOverlays();

        Task ShowLoadoutDeployedOverlay(string loadoutName, string switchType);
    }
}
