/*
 * Sends one launcher event of any LauncherEvent subtype for analytics, asynchronously.
 */
using System.Threading.Tasks;
using TelnoTix.Launcher.Analytics;

namespace TelnoTix.Launcher.Services
{
    public interface IAnalyticsService
    {
        Task SendEventAsync<T>(T launcherEvent) where T : LauncherEvent;
    }
}
