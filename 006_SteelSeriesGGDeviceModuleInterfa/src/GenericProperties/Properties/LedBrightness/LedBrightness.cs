/*
 * Holds the "led_brightness" key text and the shared key instance used by the brightness record
 * and fetcher, and maps LedBrightnessType values to serialized strings.
 */
using System.Text.Json.Serialization;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.Properties.LedBrightness;

public static class LedBrightness
{
    internal static readonly string s_ledBrightnessKeyString = "led_brightness";

    public static readonly LedBrightnessPropertyKey PropName = new LedBrightnessPropertyKey();

    public static string ToSerializedValue(this LedBrightnessType type)
    {
        return type.GetEnumMember();
    }
}
