/*
 * Wraps a slot-changed payload for OnboardProfileSlotChanged handlers; Data has a public setter.
 */
using System;

namespace SteelSeries.GG.DeviceModuleInterface.EventArguments;

public class OnboardProfileSlotChangedEventArgs(IOnboardProfileSlotChangedData data) : EventArgs
{
    public IOnboardProfileSlotChangedData Data { get; set; } = data;
}
