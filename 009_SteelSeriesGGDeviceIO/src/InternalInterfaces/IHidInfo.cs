/*
 * Per-device contract: IO runs an array of chunks with cancellation and returns a HidIOResult, and
 * a ReaderWriterLockSlim guards exclusive operations.
 */
using System;
using System.Threading;
using SteelSeries.GG.DeviceIO.Models;

namespace SteelSeries.GG.DeviceIO.InternalInterfaces;

internal interface IHidInfo : IDisposable
{
    HidIOResult IO(DeviceChunk[] chunks, CancellationToken cancellationToken);
    DeviceInfo GetDeviceInfo();
    DeviceConfiguration GetConfiguration();
    ReaderWriterLockSlim ExclusiveOperationLock { get; }
}
