/*
 * Copies one stream into another through a buffer of the caller's size, reporting the running byte
 * total after each write.
 */
using Ardalis.GuardClauses;
using System;
using System.IO;
using System.Threading.Tasks;

namespace TelnoTix.Launcher.Extensions;

public static class StreamExtensions
{
    public static async Task CopyToAsync(this Stream @this,
        Stream destination,
        long bufferSize,
        IProgress<long> progress = null)
    {
        Guard.Against.Null(@this, nameof(@this));
        Guard.Against.Null(destination, nameof(destination));
        // Zero passes this guard but gives an empty buffer, so the first read returns 0 and
        // nothing is copied.
        Guard.Against.Negative(bufferSize, nameof(bufferSize));
        if (!@this.CanRead)
        {
            throw new ArgumentException("Has to be readable", nameof(@this));
        }

        if (!destination.CanWrite)
        {
            throw new ArgumentException("Has to be writable", nameof(destination));
        }

        var buffer = new byte[bufferSize];
        long totalBytesRead = 0;
        // Copies until a read returns zero bytes: a 100-byte source with a 40-byte buffer reports
        // 40, 80, then 100.
        while (await @this.ReadAsync(buffer, 0, buffer.Length).ConfigureAwait(false) is var bytesRead
               && bytesRead != 0)
        {
            await destination.WriteAsync(buffer, 0, bytesRead).ConfigureAwait(false);
            totalBytesRead += bytesRead;
            progress?.Report(totalBytesRead);
        }
    }
}
