/*
 * Event data naming the device path that was removed, without a connection type.
 */
namespace SteelSeries.GG.DeviceIO.InternalInterfaces;

internal class PathRemovedEventArgs(string path) : EventArgs
{
    public string Path { get; } = path;
}
