using System.Collections.Generic;

namespace SteelSeries.GG.DeviceIO.InternalInterfaces;

public interface IDeviceQueries
{
    List<string> GetUsbDeviceInstanceIds();
    /// <summary>
    /// Each path carries a flag marking whether it belongs to a supported USB device.
    /// </summary>
    List<(string Path, bool IsSupportedUsbDevice)> GetHidDevicePaths();
    bool IsBluetooth(string path);
}
