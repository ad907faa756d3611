using System;

namespace SteelSeries.GG.DeviceIO;

/// <summary>
/// Exclusive use of one device, held until Dispose; chunks from other callers fail meanwhile.
/// </summary>
public interface IExclusiveDeviceLock : IDisposable
{
}
