/*
 * Process-wide launcher settings and helpers: environment selection from variables, launch-option
 * parsing, version files, per-mode paths under the app-data folder and diagnostic exports.
 * LaunchOptions is static state filled from ProcessLaunchArguments. GameInstallPath and
 * GetExtraLaunchArguments read its Mode, so it must be assigned before either is used.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows;
using TelnoTix.Launcher.Core;
using TelnoTix.Launcher.Enums;
using TelnoTix.Launcher.WebRequest;
using Newtonsoft.Json;
using Serilog;
using System.Reflection;
using System.Text;

namespace TelnoTix.Launcher.Utilities;

public static class AppUtility
{
    /// <summary>
    /// A new 0.0.0 instance is built on each read; it stands for a version file that is missing or
    /// unreadable.
    /// </summary>
    public static Version ZeroVersion => new Version(0, 0, 0);

    private static readonly ILogger _logger = Log.ForContext(typeof(AppUtility));
    public static bool IsProduction => GetEnvironment() == AppEnvironment.Production;

    /// <summary>
    /// A null Mode falls back to the app-data folder itself.
    /// </summary>
    public static string GameInstallPath => Path.Combine(SteelSeriesUtility.GetAppDataPath(), LaunchOptions.Mode ?? "");
    public static LaunchOptions LaunchOptions { get; set; }
    public static string FriendlyName { get; set; }

    public static string GetLauncherVersion()
    {
        return Assembly.GetExecutingAssembly().GetName().Version.ToString()!;
    }

    public static void EnsureAppDataPath()
    {
        var appDataPath = SteelSeriesUtility.GetAppDataPath();
        if (!Directory.Exists(appDataPath))
        {
            Directory.CreateDirectory(appDataPath);
        }
    }

    /// <summary>
    /// Each failure returns ZeroVersion: a missing file, JSON that deserializes to null, or a parse
    /// error from the file text or from the Version constructor.
    /// </summary>
    public static Version GetVersionAtPath(string path)
    {
        if (!File.Exists(path))
        {
            return ZeroVersion;
        }

        try
        {
            var semanticVersion = JsonConvert.DeserializeObject<SemanticVersion>(File.ReadAllText(path));
            return semanticVersion == null ? ZeroVersion : new Version(semanticVersion.Value);
        }
        catch (Exception)
        {
            return ZeroVersion;
        }
    }

    public static AppEnvironment GetEnvironment()
    {
        // A value that is set but cannot be parsed falls back to Production; an unset one goes to
        // the local default, which is also Production.
        var environment = Environment.GetEnvironmentVariable("ENVIRONMENT");
        if (!string.IsNullOrEmpty(environment))
        {
            // Parsing ignores case, so "production" matches Production.
            return Enum.TryParse(environment, true, out AppEnvironment env) ? env : AppEnvironment.Production;
        }

        return GetLocalAppEnvironment();
    }

    public static AppEnvironment GetAuthEnvironment()
    {
        var environment = Environment.GetEnvironmentVariable("STEELSERIES_AUTH_ENVIRONMENT");
        if (!string.IsNullOrEmpty(environment))
        {
            return Enum.TryParse(environment, true, out AppEnvironment auth) ? auth : AppEnvironment.Production;
        }

        return GetLocalAppEnvironment();
    }

    private static AppEnvironment GetLocalAppEnvironment()
    {
        return AppEnvironment.Production;
    }

    public static string GetEnvironmentText()
    {
        // Production gives an empty string; any other environment gives " - " followed by its
        // name.
        return GetEnvironment() is var appEnvironment && appEnvironment != AppEnvironment.Production ? $" - {appEnvironment}" : string.Empty;
    }

    public static string GetExtraLaunchArguments()
    {
        var environment = GetEnvironment();
        // For mode beta the file is beta.args in production, and otherwise beta- plus the
        // environment name in lower case, then .args.
        var environmentPath = environment == AppEnvironment.Production
            ? string.Empty
            : $"-{environment}".ToLower();
        var launchArgumentsPath = Path.Combine(SteelSeriesUtility.GetAppDataPath(),
            LaunchOptions.Mode + environmentPath + ".args");
        return File.Exists(launchArgumentsPath) ? File.ReadAllText(launchArgumentsPath) : string.Empty;
    }

    public static LaunchOptions ProcessLaunchArguments(string[] args)
    {
        // Flags match by substring, so any argument containing -enableDebugLog turns debug logging
        // on.
        return new LaunchOptions
        {
            DebugLogEnabled =
                !string.IsNullOrEmpty(args.FirstOrDefault(x => x.Contains("-enableDebugLog"))),
            Mode = args.FirstOrDefault(x => x.Contains("-mode")) is not null
                ? args[Array.IndexOf(args, args.FirstOrDefault(x => x.Contains("-mode"))) + 1]
                    .Trim('"')
                : "3dtelnotix"
        };
    }

    public static void ExportEnvironmentVariables()
    {
        try
        {
            var path = Path.Combine(SteelSeriesUtility.GetAppDataPath(), "environment.vars");
            var environmentVariables = Environment.GetEnvironmentVariables();
            var sb = new StringBuilder();
            // Each variable becomes a "name = value" line, overwriting any earlier export;
            // failures are only logged at debug level.
            foreach (string key in environmentVariables.Keys)
            {
                sb.AppendLine($"{key} = {environmentVariables[key]}");
            }

            File.WriteAllText(path, sb.ToString());
        }
        catch (Exception ex)
        {
            _logger.Debug(ex, "Failed to export environment variables.");
        }
    }

    public static void ExportLaunchArguments(string[] arguments)
    {
        try
        {
            var path = Path.Combine(SteelSeriesUtility.GetAppDataPath(), "launch.arguments");
            var sb = new StringBuilder();
            foreach (var argument in arguments)
            {
                sb.AppendLine(argument);
            }

            File.WriteAllText(path, sb.ToString());
        }
        catch (Exception ex)
        {
            _logger.Debug(ex, "Failed to export launch arguments.");
        }
    }

    public static void CloseApplication()
    {
        Application.Current.Shutdown();
    }

    public static bool CanCloseApplication()
    {
        // Closing is never blocked.
        return true;
    }
}
