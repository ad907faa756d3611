/*
 * Version-1 payload listing a device's onboard profiles, each pairing a string slot id with a map
 * of property values keyed by generic property key.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace SteelSeries.GG.DeviceModuleInterface.EventArguments;

public record OnboardProfileData
{
    public required string SlotId { get; set; }

    public required Dictionary<GenericProperties.GenericPropertyKey, GenericProperties.IGenericPropertyData> Properties { get; set; }
}

public record OnboardProfilesReadyDataV1 : IOnboardProfilesReadyData
{
    public required string DeviceName { get; set; }

    public required IReadOnlyList<OnboardProfileData> Profiles { get; set; }

    public int Version { get; internal init; }

    public OnboardProfilesReadyDataV1()
    {
        Version = 1;
    }

    [SetsRequiredMembers]
    protected OnboardProfilesReadyDataV1(OnboardProfilesReadyDataV1 original)
    {
        DeviceName = original.DeviceName;
        // Profiles is copied by reference, so a with-copy shares the same list and profile records
        // with the original.
        Profiles = original.Profiles;
        Version = original.Version;
    }
}
