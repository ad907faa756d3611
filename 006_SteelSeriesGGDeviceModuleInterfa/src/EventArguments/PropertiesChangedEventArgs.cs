/*
 * Wraps a property-change payload for PropertiesChanged handlers; Data's setter is private.
 */
using System;

namespace SteelSeries.GG.DeviceModuleInterface.EventArguments;

public class PropertiesChangedEventArgs(IPropertiesChangedData data) : EventArgs
{
    public IPropertiesChangedData Data { get; private set; } = data;
}
