using GG.Database.Entities;

namespace GG.Services.SubApps;

/// <summary>
/// Starts, stops and reports the helper processes ("sub-apps": oldGG, engine, performanceCoach, …).
/// </summary>
public interface ISubAppsService
{
    void EnableSubApp(string subAppName, string[] args);

    void DisableSubApp(string subAppName);

    bool IsSubAppRunning(string subAppName);

    SubApp GetSubApp(string subAppName);
}
