namespace GG.Models.AppUpdate;

/// <summary>
/// What the update server tells of a release, and how far its download and install have come.
/// </summary>
public record AppUpdateMetadata
{
    public string Application { get; set; } = string.Empty;
    public string ApplicationName { get; set; } = string.Empty;
    public string Version { get; set; } = string.Empty;
    public string Type { get; set; } = string.Empty;
    public string Checksum { get; set; } = string.Empty;
    public string Platform { get; set; } = string.Empty;
    public string? OSVersion { get; set; }
    public string InstallerURL { get; set; } = string.Empty;
    public string PageURL { get; set; } = string.Empty;
    public long FileSize { get; set; }
    public bool UpdateAvailable { get; set; }
    public bool IsUpdateDownloadReady { get; set; }
    public bool IsUpdateInstallReady { get; set; }
    public bool IsUpdateDownloading { get; set; }
    public int FailureCount { get; set; }
}
