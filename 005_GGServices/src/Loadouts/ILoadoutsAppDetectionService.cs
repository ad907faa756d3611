/*
 * Declares the running-game lookup for loadouts, with Initialize and Dispose.
 */
namespace GG.Services.Loadouts;

public interface ILoadoutsAppDetectionService : IDisposable
{
    string GetRunningGame();

    void Initialize();
}
