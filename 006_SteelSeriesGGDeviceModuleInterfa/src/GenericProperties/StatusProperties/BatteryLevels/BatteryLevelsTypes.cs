using System.Collections.Frozen;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;
using SteelSeries.GG.DeviceModuleInterface.Serialization;
using static System.Text.Json.JsonNamingPolicy;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.StatusProperties.BatteryLevels;

/// <summary>
/// `BatteryLevelsTypes` is an enum that represents the dictionary keys used in serializing the batteries property.
/// It is used to identify the type of status content being serialized or deserialized into or out of the battery context.
/// This allows and ensures implementing device modules are able to provide battery status data that is proper and parseable.
/// </summary>
[JsonConverter(typeof(JsonStringEnumMemberConverter))]
public enum BatteryLevelsTypes
{
    /// <summary>
    /// These Value strings are the dictionary keys for battery status, so a device module's data
    /// only parses when it uses exactly these spellings.
    /// </summary>
    [EnumMember(Value = "single_battery")]
    SingleBattery,
    [EnumMember(Value = "single_battery_intervals")]
    SingleBatteryIntervals,
    [EnumMember(Value = "primary_and_backup_battery")]
    PrimaryAndBackupBattery,
    [EnumMember(Value = "left_right_case_battery")]
    LeftRightCaseBattery,
}
