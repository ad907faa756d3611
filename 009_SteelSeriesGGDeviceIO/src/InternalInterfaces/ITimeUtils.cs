/*
 * Abstracts timestamps, elapsed-time math and cancellable sleeps. DefaultWindowsTimerResolutionMs
 * is a static on the interface, so implementing classes do not supply it.
 */
using System;
using System.Threading;

namespace SteelSeries.GG.DeviceIO.InternalInterfaces;

internal interface ITimeUtils
{
    public static readonly int DefaultWindowsTimerResolutionMs = 16;

    long GetTimestamp();
    TimeSpan GetElapsedTime(long startingTimestamp, long endingTimestamp);
    void Sleep(int millisecondsTimeout, CancellationToken cancellationToken = default);
    void HighResolutionWait(int millisecondsTimeout, CancellationToken cancellationToken = default);
}
