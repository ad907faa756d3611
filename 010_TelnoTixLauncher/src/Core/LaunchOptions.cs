/*
 * Holds launch settings: a debug-logging flag and a free-form mode string.
 */
namespace TelnoTix.Launcher.Core
{
    public class LaunchOptions
    {
        public bool DebugLogEnabled { get; set; }
        public string Mode { get; set; }
    }
}
