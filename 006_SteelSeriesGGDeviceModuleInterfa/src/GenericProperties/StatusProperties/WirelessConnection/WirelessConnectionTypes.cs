using System.Collections.Frozen;
using System.Runtime.Serialization;
using System.Text.Json;
using System.Text.Json.Serialization;
using SteelSeries.GG.DeviceModuleInterface.Serialization;
using static System.Text.Json.JsonNamingPolicy;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.StatusProperties.WirelessConnection;

/// <summary>
/// `WirelessConnectionTypes` is an enum that represents the dictionary keys used in serializing wireless connection
/// status information. The available types are:
/// - `twoFour_bt_wired`: A wireless connection status that can be either wired, two-point-four, or bluetooth.
/// - `left_right_case`: Wireless connection status for left, right, or case connections.
/// </summary>
[JsonConverter(typeof(JsonStringEnumMemberConverter))]
public enum WirelessConnectionTypes
{
    /// <summary>
    /// The key is in mixed case ("twoFour"), unlike the other snake_case keys, and must be matched
    /// exactly as written.
    /// </summary>
    [EnumMember(Value = "twoFour_bt_wired")]
    TwoFourBTWired,
    [EnumMember(Value = "left_right_case")]
    LeftRightCase,
}


/// <summary>
/// Represents the connection status of a wireless connection.
/// </summary>
[JsonConverter(typeof(JsonStringEnumMemberConverter))]
public enum ConnectionStatus
{
    /// <summary>
    /// Unknown is the first member and therefore the default value, so an unset status reads as
    /// unknown rather than as connected or not connected.
    /// </summary>
    [EnumMember(Value = "unknown")]
    Unknown,
    [EnumMember(Value = "connected")]
    Connected,
    [EnumMember(Value = "not_connected")]
    NotConnected
}
