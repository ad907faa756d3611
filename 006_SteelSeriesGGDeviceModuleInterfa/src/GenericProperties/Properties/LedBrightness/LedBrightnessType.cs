using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.Properties.LedBrightness;

/// <summary>
/// The types of LED brightness lighting controls.
/// </summary>
[JsonConverter(typeof(JsonStringEnumMemberConverter))]
public enum LedBrightnessType
{
    /// <summary>
    /// Only one brightness control type exists; its JSON key is this Value string.
    /// </summary>
    [EnumMember(Value = "global_led_brightness")]
    GlobalLedBrightness
}
