/*
 * Describes one overlay notification for JSON. Each property maps to a camelCase key, except the
 * sound file name, which uses a snake_case key.
 */
using System.Text.Json.Serialization;

namespace GG.Models.OverlayNotification;

public record Overlay
{
    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("displayName")]
    public string DisplayName { get; set; }

    [JsonPropertyName("type")]
    public OverlayType Type { get; set; }

    [JsonPropertyName("defaultEnabledValue")]
    public bool DefaultEnabledValue { get; set; }

    [JsonPropertyName("duration")]
    public int Duration { get; set; }

    /// <summary>
    /// The JSON key is "position", not "defaultPosition", so JSON that uses the property name would
    /// not bind here.
    /// </summary>
    [JsonPropertyName("position")]
    public OverlayPosition DefaultPosition { get; set; }

    /// <summary>
    /// Defaults to empty so it is never null when the key is missing.
    /// </summary>
    [JsonPropertyName("sound_filename")]
    public string SoundFilename { get; set; } = string.Empty;
}
