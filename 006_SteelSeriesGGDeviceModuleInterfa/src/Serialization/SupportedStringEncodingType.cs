namespace SteelSeries.GG.DeviceModuleInterface.Serialization;

/// <summary>
/// The string encodings supported by serialization.
/// </summary>
public enum SupportedStringEncodingType
{
    /// <summary>
    /// Member names are the values callers select; renaming them changes the public contract.
    /// </summary>
    UTF8,
    ASCII,
}
