using System.Text.Json.Serialization;

namespace GG.Models.Loadouts;

/// <summary>
/// Model for binding data
/// </summary>
public sealed record LoadoutBindingData
{
    /// <summary>
    /// The name of the binding data.
    /// </summary>
    [JsonPropertyName("name")]
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Directory where the installation data is
    /// for selecting only the executables in it.
    /// </summary>
    [JsonPropertyName("directory")]
    public string Directory { get; set; } = string.Empty;

    /// <summary>
    /// The path of the executable to bind to.
    /// </summary>
    [JsonPropertyName("exe_path")]
    public string ExePath { get; set; } = string.Empty;

    /// <summary>
    /// The relative path to the image file to use for the icon.
    /// </summary>
    [JsonPropertyName("image_path")]
    public string ImagePath { get; set; } = string.Empty;
}
