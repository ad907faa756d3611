using System.Runtime.Serialization;
using System.Text.Json.Serialization;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties.Properties.KeyBindings;

/// <summary>
/// Represents the possible key bindings types.
/// </summary>
[JsonConverter(typeof(JsonStringEnumMemberConverter))]
public enum KeyBindingsTypes
{
    /// <summary>
    /// The JSON key is taken from this Value string, not from the member name.
    /// </summary>
    [EnumMember(Value = "keypress_bindings")]
    KeypressBindings,
}


/// <summary>
/// Represents the possible mapping types.
/// </summary>
[JsonConverter(typeof(JsonStringEnumMemberConverter))]
public enum MappingTypes
{
    /// <summary>
    /// Each Value string is the discriminator written in JSON for a mapping; changing one breaks
    /// data already stored under the old name.
    /// </summary>
    [EnumMember(Value = "keyboard_button")]
    KeyboardButton,
    [EnumMember(Value = "keyboard_multi_button")]
    KeyboardMultiButton,
    [EnumMember(Value = "media_button")]
    MediaButton,
    [EnumMember(Value = "mouse_button")]
    MouseButton,
    [EnumMember(Value = "mouse_scroll")]
    MouseScroll,
    [EnumMember(Value = "firmware")]
    Firmware,
    [EnumMember(Value = "layer_switch")]
    LayerSwitch,
    [EnumMember(Value = "deactivated")]
    Deactivated,
}

/// <summary>
/// The action to take when a layer switch is activated.
/// </summary>
[JsonConverter(typeof(JsonStringEnumMemberConverter))]
public enum LayerSwitchAction
{
    /// <summary>
    /// Serialized as lowercase "toggle" or "hold" rather than by member name or number.
    /// </summary>
    [EnumMember(Value = "toggle")]
    Toggle,
    [EnumMember(Value = "hold")]
    Hold
}

/// <summary>
/// Represents the scroll direction directions.
/// </summary>
[JsonConverter(typeof(JsonStringEnumMemberConverter))]
public enum ScrollDirection
{
    /// <summary>
    /// Direction names are serialized as these lowercase strings, so reordering members does not
    /// affect JSON output.
    /// </summary>
    [EnumMember(Value = "up")]
    Up,
    [EnumMember(Value = "down")]
    Down,
    [EnumMember(Value = "left")]
    Left,
    [EnumMember(Value = "right")]
    Right,
}
