/*
 * Serializes a launcher event to JSON with Newtonsoft's default settings, writing the properties
 * of the runtime object.
 */
using TelnoTix.Launcher.Analytics;
using Newtonsoft.Json;

namespace TelnoTix.Launcher.Extensions;

public static class LauncherEventExtensions
{
    public static string ToJson<T>(this T launcherEvent)
        where T : LauncherEvent
    {
        return JsonConvert.SerializeObject(launcherEvent);
    }
}
