/*
 * Builds an IHidInfo from a device path and its connection type.
 */
using SteelSeries.GG.DeviceIO.Models;

namespace SteelSeries.GG.DeviceIO.InternalInterfaces;

internal interface IHidInfoFactory
{
    IHidInfo Create(DeviceConnectionType connectionType, string devicePath);
}
