/*
 * Declares one call that maps a volume path string to another path string.
 */
namespace GG.Services.AppWindowParser;

public interface IAppxVolumePathResolver
{
    string ResolveVolumePath(string volumePath);
}
