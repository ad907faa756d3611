/*
 * Reads the options on each access with fallbacks: Environment falls back to Production and
 * strings to empty, except UpdateServerAddress, which can be null. The versions come from the
 * assembly once, in the constructor. Several members return a fixed empty string or false,
 * whatever the options say.
 */
using System.Reflection;
using GG.Models.ApplicationConfiguration;
using Semver;

namespace GG.Services.ApplicationConfiguration;

/// <summary>
/// The settings the program was started with (AppConfigOptions) and the version of the running
/// assembly. Paths derive from InstallPath and DataPath; what no option gives stays empty.
/// </summary>
public class ApplicationConfigurationService : IApplicationConfigurationService
{
    private const string DatabaseFileName = "gg.db";

    private readonly AppConfigOptions _options;

    public ApplicationConfigurationService(AppConfigOptions options)
    {
        _options = options ?? throw new ArgumentNullException(nameof(options));
        var assembly = typeof(ApplicationConfigurationService).Assembly;
        var informationalVersion = assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
        // The informational version, such as 1.2.3+abcdef, is parsed leniently with
        // SemVersionStyles.Any; a missing attribute gives 0.0.0, and text that still doesn't parse
        // throws here.
        AppVersion = SemVersion.Parse(informationalVersion ?? "0.0.0", SemVersionStyles.Any);
        AssemblyVersion = assembly.GetName().Version?.ToString() ?? string.Empty;
    }

    public Env Environment => _options.Environment ?? Env.Production;

    public bool EnableDebugLog => _options.EnableDebugLog;

    public string InstallPath => _options.InstallPath ?? string.Empty;

    public string DataPath => _options.DataPath ?? string.Empty;

    /// <summary>
    /// The folder of the legacy engine, where other apps read coreProps.json.
    /// </summary>
    public string LegacyDataPath { get; } = Path.Combine(
        System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "SteelSeries", "SteelSeries Engine 3");

    /// <summary>
    /// With DataPath empty this is just "gg.db", a path relative to the current directory; LogsPath
    /// below works the same way.
    /// </summary>
    public string DatabasePath => Path.Combine(DataPath, DatabaseFileName);

    public string GGClientExecutablePath => string.Empty;

    public SemVersion AppVersion { get; }

    public string AssemblyVersion { get; }

    public string SharedDataPath => string.Empty;

    public string SharedInstallPath => string.Empty;

    public string LogsPath => Path.Combine(DataPath, "logs");

    public bool AdminAPIEnabled => _options.AdminAPIEnabled;

    public bool UseAppUpdateServiceMigration => _options.UseAppUpdateServiceMigration;

    public string DeepLinkUrl => _options.DeepLinkUrl ?? string.Empty;

    public bool IsLocalInstallerInstall() => false;

    public bool IsTestDeviceConnectionsInstall() => false;

    public string AnonymousAnalyticsWriteKey => string.Empty;

    public string AnonymousAnalyticsEndpoint => string.Empty;

    public string IdentifiedAnalyticsWriteKey => string.Empty;

    public string IdentifiedAnalyticsEndpoint => string.Empty;

    public bool EnableDeviceSupport => _options.EnableDeviceSupport;

    public bool EnableQuickSetSupport => _options.EnableQuickSetSupport;

    /// <summary>
    /// Passed through as is, so null here means no option was given.
    /// </summary>
    public string? UpdateServerAddress => _options.UpdateServerAddress;
}
