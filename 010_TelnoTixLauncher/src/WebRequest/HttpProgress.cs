/*
 * Progress snapshot for a download. The ratio and percentage come from bytes read over total size,
 * and TransferSpeed comes from bytes read over elapsed time.
 */
using System;

namespace TelnoTix.Launcher.WebRequest
{
    public struct HttpProgress
    {
        public long TotalDownloadSize { get; set; }
        public long TotalBytesRead { get; set; }
        public double RatioDownloaded => (double) TotalBytesRead / TotalDownloadSize;
        public double ProgressPercentage => Math.Round(RatioDownloaded * 100, 2);
        public DateTimeOffset StartTime { get; set; }
        public DateTimeOffset EndTime { get; set; }
        public TransferSpeed TransferSpeed => new(TotalBytesRead, EndTime - StartTime);
    }
}
