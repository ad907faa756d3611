/*
 * Version-1 payload for a property change on a device, holding two maps of property values, Old
 * and New, both keyed by generic property key.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using SteelSeries.GG.DeviceModuleInterface.GenericProperties;

namespace SteelSeries.GG.DeviceModuleInterface.EventArguments;

public record PropertiesChangedDataV1 : IPropertiesChangedData
{
    public required string DeviceName { get; set; }

    public int Version { get; internal init; }

    public required Dictionary<GenericPropertyKey, IGenericPropertyData> Old { get; set; }

    public required Dictionary<GenericPropertyKey, IGenericPropertyData> New { get; set; }

    public PropertiesChangedDataV1()
    {
        Version = 1;
    }

    [SetsRequiredMembers]
    protected PropertiesChangedDataV1(PropertiesChangedDataV1 original)
    {
        DeviceName = original.DeviceName;
        Version = original.Version;
        // Old and New are copied by reference, so a with-copy shares both dictionaries and a
        // change to one map shows in both records.
        Old = original.Old;
        New = original.New;
    }
}
