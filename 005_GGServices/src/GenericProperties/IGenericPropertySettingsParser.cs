/*
 * Declares JSON conversion of generic property settings: parsing to a key and data dictionary or
 * to keys alone, each with a context string, and serializing back.
 */
using System.Collections.Generic;
using SteelSeries.GG.DeviceModuleInterface.GenericProperties;

namespace GG.Services.GenericProperties;

public interface IGenericPropertySettingsParser
{
    Dictionary<GenericPropertyKey, IGenericPropertyData> Parse(string json, string context);

    ICollection<GenericPropertyKey> ParseKeys(string json, string context);

    string Serialize(Dictionary<GenericPropertyKey, IGenericPropertyData> settings);
}
