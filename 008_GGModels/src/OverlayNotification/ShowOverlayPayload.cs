using System.Text.Json.Serialization;

namespace GG.Models.OverlayNotification;

/// <summary>
/// Wire names come from the JsonPropertyName attributes, so renaming a property leaves the JSON
/// unchanged, but editing an attribute changes it. AnalyticsEvent is typed as object, so
/// System.Text.Json writes it using its runtime type. Record equality compares every property, and
/// AnalyticsEvent is compared by its own Equals.
/// </summary>
public record ShowOverlayPayload
{
    /// <summary>
    /// Optional title for the overlay notification
    /// </summary>
    [JsonPropertyName("title")]
    public string Title { get; set; }

    /// <summary>
    /// Optional icon definition.
    /// For all non-animated use the `icon_path` to your icon in your bundle.
    /// For animated icons use either a lottie file or a set of images.
    /// Example:
    /// "icon": {
    ///     "lottie_path": "animated/path",
    ///     "images": [ "layer1/image1.png", "layer2/image2.jpg", "layer3/image3.svg" ]
    /// }
    /// </summary>
    [JsonPropertyName("icon")]
    public OverlayIcon Icon { get; set; }

    /// <summary>
    /// Optional secondary icon definition.
    /// </summary>
    [JsonPropertyName("secondary_icon")]
    public OverlayIcon SecondaryIcon { get; set; }

    /// <summary>
    /// Optional content for the overlay notification
    /// </summary>
    [JsonPropertyName("content")]
    public string Content { get; set; }

    /// <summary>
    /// Background color of the overlay notification
    /// </summary>
    [JsonPropertyName("color")]
    public OverlayColor Color { get; set; }

    /// <summary>
    /// Unique handle for this overlay notification
    /// </summary>
    [JsonPropertyName("handle")]
    public ulong Handle { get; set; }

    /// <summary>
    /// Priority level for the overlay notification
    /// </summary>
    [JsonPropertyName("priority")]
    public OverlayPriority Priority { get; set; }

    /// <summary>
    /// Volume level for any sound played (0-100)
    /// </summary>
    [JsonPropertyName("sound_volume")]
    public int SoundVolume { get; set; }

    /// <summary>
    /// Analytics event to be reported
    /// </summary>
    [JsonPropertyName("analytics_event")]
    public object AnalyticsEvent { get; set; }
}
