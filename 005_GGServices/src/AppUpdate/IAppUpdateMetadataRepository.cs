/*
 * Declares storing, reading and clearing a single update metadata object; the read result is
 * nullable.
 */
using GG.Models.AppUpdate;

namespace GG.Services.AppUpdate;

public interface IAppUpdateMetadataRepository
{
    AppUpdateMetadata? GetAppUpdateMetadata();

    void StoreAppUpdateMetadata(AppUpdateMetadata metadata);

    void ClearAppUpdateMetadata();
}
