/*
 * Declares one call that returns a sequence of Appx install location strings.
 */
using System.Collections.Generic;

namespace GG.Services.AppWindowParser;

public interface IAppxInstallLocationService
{
    IEnumerable<string> GetAppxInstallLocations();
}
