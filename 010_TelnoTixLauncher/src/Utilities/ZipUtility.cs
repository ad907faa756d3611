/*
 * Extracts a zip archive into a folder, reporting failure as false with a fatal log entry instead
 * of an exception.
 */
using System;
using System.IO.Compression;
using Serilog;

namespace TelnoTix.Launcher.Utilities
{
    public static class ZipUtility
    {
        private static readonly ILogger _logger = Log.ForContext(typeof(ZipUtility));

        public static bool TryExtractZip(string sourceArchiveFileName, string destinationDirectoryName)
        {
            try
            {
                // This overload does not overwrite, so files already at the destination make the
                // extraction fail.
                ZipFile.ExtractToDirectory(sourceArchiveFileName, destinationDirectoryName);
                return true;
            }
            catch (Exception e)
            {
                _logger.Fatal(e, "Failed to extract zip file");
                return false;
            }
        }
    }
}
