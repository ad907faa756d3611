/*
 * Analytics event named "App Start Failed" that carries the app name under "component".
 */
namespace TelnoTix.Launcher.Analytics
{
    public class LauncherEventAppStartFailed : LauncherEvent
    {
        public override string Name => "App Start Failed";

        public LauncherEventAppStartFailed(string appName)
        {
            AddProperty("component", appName);
        }
    }
}
