/*
 * Carries the DeviceInfo, set once through the primary constructor, for a disconnect event.
 */
using System;

namespace SteelSeries.GG.DeviceIO.Models
{
    public class DeviceInterfaceDisconnectedEventArgs(DeviceInfo deviceInfo) : EventArgs
    {
        public DeviceInfo DeviceInfo { get; } = deviceInfo;
    }
}
