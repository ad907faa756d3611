/*
 * Analytics event named "App Downloaded" that carries the download item name under "component".
 */
namespace TelnoTix.Launcher.Analytics
{
    public class LauncherEventAppDownloaded : LauncherEvent
    {
        public override string Name => "App Downloaded";

        public LauncherEventAppDownloaded(string downloadItemName)
        {
            AddProperty("component", downloadItemName);
        }
    }
}
