/*
 * Public device I/O contract. Initialize takes filter parameters and returns device descriptions.
 * HidIO runs chunk arrays on the device with a given unique ID. The exclusive-lock call may return
 * null. Two events report interfaces connecting and disconnecting.
 */
using System.Collections.Generic;
using SteelSeries.GG.DeviceIO.Models;
using System.Threading;
using System;

namespace SteelSeries.GG.DeviceIO;

public interface IIOLib
{
    ICollection<DeviceInfo> Initialize(DeviceFilterParams deviceFilterParams);
    void Unload();
    ICollection<DeviceInfo> GetDevices();
    HidIOResult HidIO(long uniqueId, DeviceChunk[] chunks, CancellationToken cancellationToken = default);
    IExclusiveDeviceLock? TryGetDeviceExclusiveLock(long uniqueId, int timeoutMs);
    event EventHandler<DeviceInterfaceConnectedEventArgs> DeviceInterfaceConnected;
    event EventHandler<DeviceInterfaceDisconnectedEventArgs> DeviceInterfaceDisconnected;
}
