/*
 * Builds the console logger: Information and above go to the console and Error and above to
 * standard error. Debug mode lowers only the logger's own minimum level.
 */
using TelnoTix.Launcher.Extensions;
using Serilog;
using Serilog.Events;

namespace TelnoTix.Launcher.Utilities;

public static class LoggerUtility
{
    public static ILogger CreateLogger(bool debugMode)
    {
        var loggerConfiguration = new LoggerConfiguration()
            .WriteTo.Console(LogEventLevel.Information,
                "[{Timestamp:HH:mm:ss} {Level:u3}] {Message:lj}{NewLine}{Exception}",
                standardErrorFromLevel: LogEventLevel.Error);

        return loggerConfiguration
            .ApplyDebugMode(debugMode)
            .CreateLogger();
    }
}
