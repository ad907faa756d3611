/*
 * Analytics event named "App Started" that carries the app name under "component".
 */
namespace TelnoTix.Launcher.Analytics
{
    public class LauncherEventAppStarted : LauncherEvent
    {
        public override string Name => "App Started";

        public LauncherEventAppStarted(string appName)
        {
            AddProperty("component", appName);
        }
    }
}
