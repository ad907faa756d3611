/*
 * Carries the DeviceInfo, set once through the primary constructor, for a connect event.
 */
using System;

namespace SteelSeries.GG.DeviceIO.Models
{
    public class DeviceInterfaceConnectedEventArgs(DeviceInfo deviceInfo) : EventArgs
    {
        public DeviceInfo DeviceInfo { get; } = deviceInfo;
    }
}
