using System.Collections.Generic;

namespace SteelSeries.GG.DeviceIO.InternalInterfaces;

public interface IDeviceQueries
{
    List<string> GetUsbDeviceInstanceIds();
    /// <summary>
    /// Each path carries a flag marking whether it belongs to a Bluetooth device.
    /// </summary>
    List<(string Path, bool IsBluetooth)> GetHidDevicePaths();
    bool IsBluetooth(string path);
}
