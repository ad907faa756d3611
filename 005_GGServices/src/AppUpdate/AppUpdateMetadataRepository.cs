/*
 * Keeps update metadata in the database as one key/value row per field, and maps those rows to and
 * from an AppUpdateMetadata object. GetAppUpdateMetadata reads every row inside a serializable
 * read-only transaction and fills in defaults for keys that are missing or cannot be parsed.
 * StoreAppUpdateMetadata updates rows whose keys already exist, inserts the missing ones, and
 * commits once. ClearAppUpdateMetadata deletes every row. Each call opens its own scope, so the
 * class holds no state beyond the scope factory.
 */
using System.Data;
using EntityFramework.DbContextScope.Interfaces;
using GG.Database;
using GG.Models.AppUpdate;

namespace GG.Services.AppUpdate;

public class AppUpdateMetadataRepository : IAppUpdateMetadataRepository
{
    // Metadata keys
    private const string VersionKey = "VERSION";
    private const string TypeKey = "TYPE";
    private const string InstallerUrlKey = "URL";
    private const string ChecksumKey = "CHECKSUM";
    private const string PlatformKey = "PLATFORM";
    private const string PlatformVersionKey = "OS_VERSION";
    private const string UpdateAvailableKey = "UPDATE_AVAILABLE";
    private const string FileSizeKey = "FILE_SIZE";
    private const string AppNameKey = "APP_NAME";
    private const string PageUrlKey = "PAGE_URL";
    private const string IsUpdateDownloadReadyKey = "IS_UPDATE_DOWNLOAD_READY";
    private const string IsUpdateInstallReadyKey = "IS_UPDATE_INSTALL_READY";
    private const string IsUpdateDownloadingKey = "IS_UPDATE_DOWNLOADING";
    private const string FailureCountKey = "FAILURE_COUNT";
    private const string ApplicationKey = "APPLICATION";

    private readonly IDbContextScopeFactory _dbContextScopeFactory;

    public AppUpdateMetadataRepository(IDbContextScopeFactory dbContextScopeFactory)
    {
        _dbContextScopeFactory = dbContextScopeFactory ?? throw new ArgumentNullException(nameof(dbContextScopeFactory));
    }

    public AppUpdateMetadata GetAppUpdateMetadata()
    {
        using var ctxScope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(IsolationLevel.Serializable);
        // The whole table is loaded into memory as key to value. Two rows with the same key would
        // make ToDictionary throw.
        var items = ctxScope.DbContexts.Get<IGGDbContext>().AppUpdateMetadata.ToDictionary(r => r.Key, r => r.Value);
        return new AppUpdateMetadata
        {
            Application = items.GetValueOrDefault(ApplicationKey, ""),
            Version = items.GetValueOrDefault(VersionKey, ""),
            Type = items.GetValueOrDefault(TypeKey, ""),
            InstallerURL = items.GetValueOrDefault(InstallerUrlKey, ""),
            Checksum = items.GetValueOrDefault(ChecksumKey, ""),
            Platform = items.GetValueOrDefault(PlatformKey, ""),
            OSVersion = items.GetValueOrDefault(PlatformVersionKey, ""),
            ApplicationName = items.GetValueOrDefault(AppNameKey, ""),
            PageURL = items.GetValueOrDefault(PageUrlKey, ""),
            UpdateAvailable = bool.TryParse(items.GetValueOrDefault(UpdateAvailableKey), out var updateAvailable) && updateAvailable,
            FileSize = long.TryParse(items.GetValueOrDefault(FileSizeKey), out var fileSize) ? fileSize : 0,
            IsUpdateDownloadReady = bool.TryParse(items.GetValueOrDefault(IsUpdateDownloadReadyKey), out var downloadReady) && downloadReady,
            IsUpdateInstallReady = bool.TryParse(items.GetValueOrDefault(IsUpdateInstallReadyKey), out var installReady) && installReady,
            IsUpdateDownloading = bool.TryParse(items.GetValueOrDefault(IsUpdateDownloadingKey), out var isDownloading) && isDownloading,
            FailureCount = int.TryParse(items.GetValueOrDefault(FailureCountKey), out var failureCount) ? failureCount : 0
        };
    }

    public void StoreAppUpdateMetadata(AppUpdateMetadata metadata)
    {
        // All values are converted to text. The bools are written as "True"/"False", which
        // bool.TryParse in GetAppUpdateMetadata reads back case-insensitively, and the numbers are
        // written in the current culture's format.
        var metadataDict = new Dictionary<string, string>
        {
            [VersionKey] = metadata.Version,
            [TypeKey] = metadata.Type,
            [InstallerUrlKey] = metadata.InstallerURL.ToString(),
            [ChecksumKey] = metadata.Checksum,
            [PlatformKey] = metadata.Platform,
            [PlatformVersionKey] = metadata.OSVersion,
            [UpdateAvailableKey] = metadata.UpdateAvailable.ToString(),
            [FileSizeKey] = metadata.FileSize.ToString(),
            [AppNameKey] = metadata.ApplicationName,
            [PageUrlKey] = metadata.PageURL.ToString(),
            [IsUpdateDownloadReadyKey] = metadata.IsUpdateDownloadReady.ToString(),
            [IsUpdateInstallReadyKey] = metadata.IsUpdateInstallReady.ToString(),
            [IsUpdateDownloadingKey] = metadata.IsUpdateDownloading.ToString(),
            [FailureCountKey] = metadata.FailureCount.ToString(),
            [ApplicationKey] = metadata.Application
        };

        using var ctxScope = _dbContextScopeFactory.CreateWithTransaction(IsolationLevel.Serializable);
        var ctx = ctxScope.DbContexts.Get<IGGDbContext>();
        // Existing rows are keyed by Key so that each field can update its row in place instead of
        // adding a duplicate.
        var records = ctx.AppUpdateMetadata.ToDictionary(r => r.Key, r => r);

        foreach (var (key, value) in metadataDict)
        {
            if (records.TryGetValue(key, out var record))
            {
                // The existing row gets a copy of itself with only Value replaced, and SetValues
                // applies that change to the tracked entity.
                ctx.SetValues(record, record with { Value = value });
                continue;
            }

            // add new row
            ctx.AppUpdateMetadata.Add(new GG.Database.Entities.AppUpdateMetadata
            {
                Key = key,
                Value = value
            });
        }

        // All updates and inserts are committed together. Rows whose keys are not in metadataDict
        // are left as they are.
        ctxScope.SaveChanges();
    }

    public void ClearAppUpdateMetadata()
    {
        using var ctxScope = _dbContextScopeFactory.CreateWithTransaction(IsolationLevel.Serializable);
        var ctx = ctxScope.DbContexts.Get<IGGDbContext>();
        // Every row in the table is removed in one transaction. The next GetAppUpdateMetadata then
        // returns all defaults.
        ctx.AppUpdateMetadata.RemoveRange(ctx.AppUpdateMetadata);
        ctxScope.SaveChanges();
    }
}
