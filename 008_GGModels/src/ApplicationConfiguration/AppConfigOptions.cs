/*
 * Mutable holder for startup configuration: the raw argument arrays, the target environment,
 * install and data paths, and feature switches. The arrays start empty rather than null, and the
 * nullable members stay null until set.
 */
using System;

namespace GG.Models.ApplicationConfiguration;

public class AppConfigOptions
{
    public string[] OldGGArgs { get; set; } = System.Array.Empty<string>();
    public string[] Args { get; set; } = System.Array.Empty<string>();
    public Env? Environment { get; set; }
    public bool EnableDebugLog { get; set; }
    public string? InstallPath { get; set; }
    public string? DataPath { get; set; }
    public bool AdminAPIEnabled { get; set; }
    public bool UseAppUpdateServiceMigration { get; set; }
    public string? DeepLinkUrl { get; set; }
    public bool EnableDeviceSupport { get; set; }
    public bool EnableQuickSetSupport { get; set; }
    /// <summary>
    /// The update server's address (scheme, host and port); it replaces the environment's.
    /// </summary>
    public string? UpdateServerAddress { get; set; }
}
