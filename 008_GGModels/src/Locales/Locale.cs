using System.Diagnostics.CodeAnalysis;

namespace GG.Models.Locales;

/// <summary>
/// The available locales
/// </summary>
public record Locale
{
    /// <summary>
    /// Json iso code of the locale.
    /// </summary>
    public required string Iso { get; set; }

    /// <summary>
    /// The language of this locale.
    /// </summary>
    public required string Language { get; set; }
}
