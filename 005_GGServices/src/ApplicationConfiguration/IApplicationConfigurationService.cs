/*
 * Exposes read-only application configuration: environment, debug and feature switches, install,
 * data, database, shared and log paths, the client executable path, version values, a deep link,
 * and analytics keys and endpoints, plus two install-type checks. Only getters and checks are
 * declared, so no value can be changed through this interface.
 */
using GG.Models.ApplicationConfiguration;
using System;

namespace GG.Services.ApplicationConfiguration;

public interface IApplicationConfigurationService
{
    Env Environment { get; }

    bool EnableDebugLog { get; }

    string InstallPath { get; }

    string DataPath { get; }

    string LegacyDataPath { get; }

    string DatabasePath { get; }

    string GGClientExecutablePath { get; }

    /// <summary>
    /// AppVersion uses the Semver library's SemVersion type, while AssemblyVersion is a plain
    /// string.
    /// </summary>
    Semver.SemVersion AppVersion { get; }

    string AssemblyVersion { get; }

    string SharedDataPath { get; }

    string SharedInstallPath { get; }

    string LogsPath { get; }

    bool AdminAPIEnabled { get; }

    bool UseAppUpdateServiceMigration { get; }

    string DeepLinkUrl { get; }

    bool IsLocalInstallerInstall();
    bool IsTestDeviceConnectionsInstall();
    string AnonymousAnalyticsWriteKey { get; }
    string AnonymousAnalyticsEndpoint { get; }
    string IdentifiedAnalyticsWriteKey { get; }
    string IdentifiedAnalyticsEndpoint { get; }

    bool EnableDeviceSupport { get; }

    bool EnableQuickSetSupport { get; }

    /// <summary>
    /// The update server's address, replacing the environment's; null or empty keeps the latter.
    /// </summary>
    string? UpdateServerAddress { get; }
}
