namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.StatusProperties.WirelessConnection;

/// <summary>
/// GenericStatusProperty containing status information about the device's wireless connection to a container device
/// </summary>
public static class WirelessConnection
{
    /// <summary>
    /// Must stay above PropName, because static fields initialize in textual order and the key
    /// constructor reads this string. Placed after it, the key would get null.
    /// </summary>
    internal static readonly string s_wirelessConnectionKeyString = "wirelessConnection";
    /// <summary>
    /// A shared key instance, equal to any other WirelessConnectionPropertyKey.
    /// </summary>
    public static readonly WirelessConnectionPropertyKey PropName = new();

    /// <summary>
    /// Returns the string representation of the enum member as specified by the EnumMemberAttribute
    /// </summary>
    /// <param name="type">The WirelessConnectionTypes enum to serialize</param>
    /// <returns>String representation of the enum</returns>
    public static string ToSerializedValue(this WirelessConnectionTypes type)
    {
        return type.GetEnumMember();
    }

    /// <summary>
    /// Returns the string representation of the enum member as specified by the EnumMemberAttribute
    /// </summary>
    /// <param name="connectionStatus">The WirelessConnectionStatus enum to serialize</param>
    /// <returns>String representation of the enum</returns>
    public static string ToSerializedValue(this ConnectionStatus connectionStatus)
    {
        return connectionStatus.GetEnumMember();
    }
}
