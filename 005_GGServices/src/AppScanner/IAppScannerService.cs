/*
 * Declares one call that returns a read-only list of condensed library games.
 */
using GG.Models.ApplicationScanning;
using System.Collections.Generic;

namespace GG.Services.AppScanner
{
    public interface IAppScannerService
    {
        public IReadOnlyList<CondensedLibraryGame> GetScannedGames();
    }
}
