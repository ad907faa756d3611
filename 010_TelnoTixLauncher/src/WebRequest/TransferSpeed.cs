/*
 * Immutable pair of bytes read and elapsed time. ToString reports the average download speed in
 * B/s, KB/s or MB/s.
 */
using System;

namespace TelnoTix.Launcher.WebRequest;

public readonly struct TransferSpeed
{
    public readonly long TotalBytesRead;
    public readonly TimeSpan TotalTimeTaken;

    public TransferSpeed(long totalBytesRead, TimeSpan totalTimeTaken)
    {
        TotalBytesRead = totalBytesRead;
        TotalTimeTaken = totalTimeTaken;
    }

    private string GetDownloadSpeedFormatted()
    {
        const string downloadSpeedIndicator = "Download Speed: ";

        var totalBytesRead = TotalBytesRead;
        var totalTimeTakenInSeconds = TotalTimeTaken.TotalSeconds;

        // This is double division, so zero elapsed time gives Infinity or NaN rather than an
        // exception.
        var bytesPerSecond = totalBytesRead / totalTimeTakenInSeconds;

        // Thresholds use 1024-based units and strict comparisons. For example, 5,242,880 bytes in
        // 3 s is about 1,747,627 B/s, which is above 1,048,576, so the result is 1.67 MB/s and N0
        // prints "2 MB/s".
        if (bytesPerSecond > 1024 * 1024)
        {
            var megabytesPerSecond = totalBytesRead / 1024d / 1024d / totalTimeTakenInSeconds;
            return $"{downloadSpeedIndicator}{megabytesPerSecond:N0} MB/s";
        }

        if (bytesPerSecond > 1024)
        {
            var kilobytesPerSecond = totalBytesRead / 1024d / totalTimeTakenInSeconds;
            return $"{downloadSpeedIndicator}{kilobytesPerSecond:N0} KB/s";
        }

        return $"{downloadSpeedIndicator}{totalBytesRead / totalTimeTakenInSeconds:N0} B/s";
    }

    public override string ToString()
    {
        return GetDownloadSpeedFormatted();
    }
}
