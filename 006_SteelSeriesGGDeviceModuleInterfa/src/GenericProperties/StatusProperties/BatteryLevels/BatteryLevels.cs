/*
 * Holds the "batteryLevels" status key text and the shared key instance used by the battery status
 * record and fetcher, and maps BatteryLevelsTypes values to serialized strings.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.StatusProperties.BatteryLevels;

public static class BatteryLevels
{
    internal static readonly string s_batteryLevelsKeyString = "batteryLevels";

    public static readonly BatteryLevelsPropertyKey PropName = new BatteryLevelsPropertyKey();

    public static string ToSerializedValue(this BatteryLevelsTypes type)
    {
        return type.GetEnumMember();
    }
}
