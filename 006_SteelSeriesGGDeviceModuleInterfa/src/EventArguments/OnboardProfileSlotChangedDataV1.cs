/*
 * Version-1 payload for an onboard profile slot change, naming the device and giving the slot as
 * an integer.
 */
using System.Diagnostics.CodeAnalysis;

namespace SteelSeries.GG.DeviceModuleInterface.EventArguments;

public record OnboardProfileSlotChangedDataV1 : IOnboardProfileSlotChangedData
{
    public required string DeviceName { get; set; }

    public int Version { get; internal init; }

    public required int Slot { get; set; }

    public OnboardProfileSlotChangedDataV1()
    {
        Version = 1;
    }

    /// <summary>
    /// Copy constructor behind with-expressions copies all three values, so SetsRequiredMembers
    /// lets copies skip DeviceName and Slot.
    /// </summary>
    [SetsRequiredMembers]
    protected OnboardProfileSlotChangedDataV1(OnboardProfileSlotChangedDataV1 original)
    {
        DeviceName = original.DeviceName;
        Version = original.Version;
        Slot = original.Slot;
    }
}
