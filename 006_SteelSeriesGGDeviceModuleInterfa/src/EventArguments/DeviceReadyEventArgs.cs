/*
 * Wraps a device-ready payload for DeviceReady handlers, exposed only through its interface.
 */
using System;

namespace SteelSeries.GG.DeviceModuleInterface.EventArguments;

public class DeviceReadyEventArgs(IDeviceReadyData data) : EventArgs
{
    public IDeviceReadyData Data { get; private set; } = data;
}
