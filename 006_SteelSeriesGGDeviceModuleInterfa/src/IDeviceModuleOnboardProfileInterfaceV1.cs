/*
 * Contract for onboard profile slots, kept separate from IDeviceModuleInterfaceV1: list slot ids,
 * read one slot's property map, write and save one, and events for profile readiness and slot
 * changes.
 */
using System;
using System.Collections.Generic;
using SteelSeries.GG.DeviceModuleInterface.EventArguments;
using SteelSeries.GG.DeviceModuleInterface.GenericProperties;

namespace SteelSeries.GG.DeviceModuleInterface;

public interface IDeviceModuleOnboardProfileInterfaceV1
{
    /// <summary>
    /// Slots are addressed here by string id, while the slot-changed payload reports Slot as an
    /// int.
    /// </summary>
    void WriteAndSaveOnboardProfileSlot(string slotId, Dictionary<GenericPropertyKey, IGenericPropertyData> data);

    IReadOnlyList<string> OnboardProfileSlotIds();

    Dictionary<GenericPropertyKey, IGenericPropertyData> ReadOnboardProfileSlot(string slotId);

    event EventHandler<OnboardProfilesReadyEventArgs>? OnboardProfilesReady;

    event EventHandler<OnboardProfileSlotChangedEventArgs>? OnboardProfileSlotChanged;
}
