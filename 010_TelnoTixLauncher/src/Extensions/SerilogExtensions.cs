/*
 * Lowers the logger's minimum level to Debug when debug mode is on; otherwise the configuration
 * passes through unchanged.
 */
using Serilog;

namespace TelnoTix.Launcher.Extensions;

public static class SerilogExtensions
{
    public static LoggerConfiguration ApplyDebugMode(this LoggerConfiguration config, bool debugMode)
    {
        return debugMode == false ? config : config.MinimumLevel.Debug();
    }
}
