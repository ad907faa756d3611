/*
 * Event data for a new device path, carrying the path and how the device is connected.
 */
using SteelSeries.GG.DeviceIO.Models;

namespace SteelSeries.GG.DeviceIO.InternalInterfaces;

internal class PathAddedEventArgs(string path, DeviceConnectionType connectionType) : EventArgs
{
    public string Path { get; } = path;
    public DeviceConnectionType ConnectionType { get; } = connectionType;
}
