/*
 * Wraps a status-property-change payload for StatusPropertiesChanged handlers; Data's setter is
 * private.
 */
using System;

namespace SteelSeries.GG.DeviceModuleInterface.EventArguments;

public class StatusPropertiesChangedEventArgs(IStatusPropertiesChangedData data) : EventArgs
{
    public IStatusPropertiesChangedData Data { get; private set; } = data;
}
