/*
 * Analytics event named "App Download Started" that carries the download item name under
 * "component".
 */
namespace TelnoTix.Launcher.Analytics
{
    public class LauncherEventAppDownloadStarted : LauncherEvent
    {
        public override string Name => "App Download Started";

        public LauncherEventAppDownloadStarted(string downloadItemName)
        {
            AddProperty("component", downloadItemName);
        }
    }
}
