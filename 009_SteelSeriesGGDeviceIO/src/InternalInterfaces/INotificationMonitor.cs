/*
 * While listening, raises events when a device path is added or removed, or when USB devices
 * change.
 */
using System;

namespace SteelSeries.GG.DeviceIO.InternalInterfaces;

internal interface INotificationMonitor
{
    void BeginListening();

    void StopListening();

    event EventHandler<PathAddedEventArgs> PathAdded;

    event EventHandler<PathRemovedEventArgs> PathRemoved;

    event EventHandler UsbDevicesChanged;
}
