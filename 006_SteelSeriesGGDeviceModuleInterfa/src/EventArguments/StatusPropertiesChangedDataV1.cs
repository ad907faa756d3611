/*
 * Version-1 payload for a status-property change on a device, holding Old and New maps that use
 * status keys and status values, a separate type set from ordinary properties.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using SteelSeries.GG.DeviceModuleInterface.GenericProperties;

namespace SteelSeries.GG.DeviceModuleInterface.EventArguments;

public record StatusPropertiesChangedDataV1 : IStatusPropertiesChangedData
{
    public required string DeviceName { get; set; }

    public int Version { get; internal init; }

    public required Dictionary<GenericStatusPropertyKey, IGenericStatusPropertyData> Old { get; set; }

    public required Dictionary<GenericStatusPropertyKey, IGenericStatusPropertyData> New { get; set; }

    public StatusPropertiesChangedDataV1()
    {
        Version = 1;
    }

    [SetsRequiredMembers]
    protected StatusPropertiesChangedDataV1(StatusPropertiesChangedDataV1 original)
    {
        DeviceName = original.DeviceName;
        Version = original.Version;
        // Old and New are copied by reference, so a with-copy shares both dictionaries and a
        // change to one map shows in both records.
        Old = original.Old;
        New = original.New;
    }
}
