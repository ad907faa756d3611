/*
 * Converts a path that starts with a Windows volume name into a usable local path by swapping the
 * volume prefix for a drive or folder where that volume is reachable. Lookups hit a
 * case-insensitive cache, and on a miss the cache is rebuilt once from the volume service and
 * retried. When the cache is rebuilt, volumes with drive paths map to a drive root or their first
 * mount path. Volumes without one are matched to appx install folders by comparing the file
 * identity of AppxManifest.xml in each.
 */
using System.Collections.Concurrent;
using GG.Interop.Services.VolumeManagement;

namespace GG.Services.AppWindowParser;

public class AppxVolumePathResolver : IAppxVolumePathResolver
{
    private const string AppxManifestXml = "AppxManifest.xml";

    private readonly IVolumeManagementService _volumeManagementService;
    private readonly IAppxInstallLocationService _appxInstallLocationService;
    private readonly ILogger _logger;
    /// <summary>
    /// Keys are volume prefixes that end in a separator. Entries are added or overwritten on
    /// refresh but never removed.
    /// </summary>
    private readonly ConcurrentDictionary<string, string> _volumePathCache = new(StringComparer.OrdinalIgnoreCase);

    public AppxVolumePathResolver(IVolumeManagementService volumeManagementService, IAppxInstallLocationService appxInstallLocationService, ILogger logger)
    {
        _volumeManagementService = volumeManagementService ?? throw new ArgumentNullException(nameof(volumeManagementService));
        _appxInstallLocationService = appxInstallLocationService ?? throw new ArgumentNullException(nameof(appxInstallLocationService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    public string ResolveVolumePath(string volumePath)
    {
        // Paths shorter than 4 characters cannot hold the 4-character prefix that is skipped
        // below. A path of exactly 4 characters leaves an empty remainder, and the separator check
        // then rejects it.
        if (string.IsNullOrWhiteSpace(volumePath) || volumePath.Length < 4)
        {
            return string.Empty;
        }

        // The search starts after the first 4 characters, so the separators inside that prefix are
        // skipped.
        var relativePathStart = volumePath[4..].IndexOfAny(['\\', '/']);
        if (relativePathStart < 0)
        {
            return string.Empty;
        }
        // Adding 4 gives the index in the full path, and adding 1 more keeps the separator in the
        // volume part. For @"\\?\Volume{X}\App\a.exe", the separator is at 9 in the remainder, so
        // the split is at 14, giving @"\\?\Volume{X}\" and "App\a.exe".
        relativePathStart += 5;

        var volume = volumePath[..relativePathStart];
        var relativePath = volumePath[relativePathStart..];
        var mappedVolume = LookupVolumePath(volume);

        if (string.IsNullOrWhiteSpace(mappedVolume))
        {
            // A miss causes a single rebuild and retry, so volumes mounted since the last refresh
            // can be found.
            RefreshVolumePathCache();
            mappedVolume = LookupVolumePath(volume);
        }

        if (string.IsNullOrWhiteSpace(mappedVolume))
        {
            return string.Empty;
        }

        return System.IO.Path.Join(mappedVolume, relativePath);
    }

    private string LookupVolumePath(string volume)
    {
        return _volumePathCache.TryGetValue(volume, out var volumePath) ? volumePath : string.Empty;
    }

    private void RefreshVolumePathCache()
    {
        var volumesWithPaths = _volumeManagementService.GetAllVolumesWithPaths();
        var (cache, installLocationsCache) = GetPathsAndFileInfosFromVolumesData(volumesWithPaths);
        var appxInstallLocations = _appxInstallLocationService.GetAppxInstallLocations();

        foreach (var appxLocation in appxInstallLocations)
        {
            if (string.IsNullOrWhiteSpace(appxLocation))
            {
                continue;
            }

            var appxManifestFile = GetAppxManifestFileIdentity(appxLocation);

            if (appxManifestFile != null && installLocationsCache.TryGetValue(appxManifestFile.Value, out var installLocationVolumePath))
            {
                _logger.Debug($"Caching appx volume path from AppxManifest.xml: {installLocationVolumePath} => {appxLocation}");
                // The volume is mapped to the install folder itself, overriding any drive mapping
                // found for the same key.
                cache[installLocationVolumePath.ToLowerInvariant()] = appxLocation;
            }
        }

        // Entries are merged into the shared cache rather than replacing it, so mappings from
        // earlier refreshes remain.
        foreach (var (volumePath, resolvedPath) in cache)
        {
            _volumePathCache[volumePath.ToLowerInvariant()] = resolvedPath;
        }
    }

    private (Dictionary<string, string> Cache, Dictionary<VolumeFileIdentity, string> InstallLocationsCache) GetPathsAndFileInfosFromVolumesData(Dictionary<string, List<string>> volumesWithPaths)
    {
        var cache = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        var installLocationsCache = new Dictionary<VolumeFileIdentity, string>();

        foreach (var (volumePath, driveLetterPaths) in volumesWithPaths)
        {
            // For a volume with no mount paths, the identity of its root AppxManifest.xml is
            // recorded, so that RefreshVolumePathCache can match it against appx install folders.
            if (driveLetterPaths.Count == 0)
            {
                // noumber volume (USB without drive letter), check AppxManifest.xml
                var manifestID = GetAppxManifestFileIdentity(volumePath);

                if (manifestID.HasValue)
                {
                    installLocationsCache[manifestID.Value] = volumePath;
                }

                continue;
            }

            // A path of length 3 is a drive root such as "D:\", and it is preferred over a folder
            // mount.
            var windowsDrivePath = driveLetterPaths.FirstOrDefault(path => path.Length == 3);

            if (string.IsNullOrWhiteSpace(windowsDrivePath))
            {
                // e.g. "D:\\Games\\"
                windowsDrivePath = driveLetterPaths[0];
            }

            // This skips the volume when the fallback path is itself empty or whitespace.
            if (string.IsNullOrWhiteSpace(windowsDrivePath))
            {
                continue;
            }

            _logger.Debug($"Caching appx volume path from Windows volume drives: {volumePath} => {windowsDrivePath}");
            cache[volumePath.ToLowerInvariant()] = windowsDrivePath;
        }

        return (cache, installLocationsCache);
    }

    private VolumeFileIdentity? GetAppxManifestFileIdentity(string directoryPath)
    {
        var appxManifestPath = System.IO.Path.Join(directoryPath, AppxManifestXml);
        // Returns null when the service gives no identity. Callers then skip that directory.
        return _volumeManagementService.GetFileIdentity(appxManifestPath);
    }
}
