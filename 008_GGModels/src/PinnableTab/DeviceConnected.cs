/*
 * Constants for a device-connected event: its name, the key carrying the device type, and numeric
 * type codes grouped into frozen sets for lookup.
 */
using System.Collections.Frozen;
using System.Collections.Generic;

namespace GG.Models.PinnableTab;

public static class DeviceConnected
{
    public const string EventName = "deviceConnected";
    public const string DeviceTypeName = "type";
    public const int Headset = 3;
    public const int Speaker = 11;
    public const int Microphone = 12;
    public const int Mouse = 1;
    
    
    /// <summary>
    /// Built once when the type initializes and read-only afterwards, so Contains checks are cheap;
    /// a new audio code must also be added here to match.
    /// </summary>
    public static readonly FrozenSet<int> s_audioTypes = new HashSet<int>
    {
        Headset,
        Speaker,
        Microphone
    }.ToFrozenSet();

    // Keep mouse type in a frozen set too (single value).
    public static readonly FrozenSet<int> s_mouseTypes = new HashSet<int>
    {
        Mouse
    }.ToFrozenSet();
}
