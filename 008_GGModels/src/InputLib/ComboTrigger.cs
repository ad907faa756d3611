using System;
using System.Text.Json.Serialization;

namespace GG.Models.InputLib;

/// <summary>
/// Represents a trigger within a combo state machine.
/// </summary>
public record ComboTrigger()
{
    /// <summary>
    /// Gets or sets the HID code of the trigger.
    /// </summary>
    [JsonPropertyName("hidCode")]
    public ushort HIDCode { get; set; }

    /// <summary>
    /// Gets or sets the page of the trigger.
    /// </summary>
    [JsonPropertyName("page")]
    public byte Page { get; set; }

    /// <summary>
    /// Gets or sets the type of the trigger.
    /// </summary>
    [JsonPropertyName("type")]
    public byte Type { get; set; }

    /// <summary>
    /// Gets or sets the direction, if applicable, of the trigger.
    /// </summary>
    [JsonPropertyName("direction")]
    public sbyte Direction { get; set; }

    /// <summary>
    /// Gets or sets the key modifier for the trigger.
    /// </summary>
    [JsonPropertyName("modifiers")]
    public byte Modifier { get; set; }
}
