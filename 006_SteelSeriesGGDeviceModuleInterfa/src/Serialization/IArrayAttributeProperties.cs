using SteelSeries.GG.DeviceIO.Models;

namespace SteelSeries.GG.DeviceModuleInterface.Serialization;

/// <summary>
/// Properties of an attribute that processes an array type.
/// </summary>
public interface IArrayAttributeProperties
{
    /// <summary>
    /// This is the maximum array length this attribute expects.
    /// </summary>
    int MaximumLength { get; init; }

    /// <summary>
    /// The byte size of the length prependant.
    /// </summary>
    int PrependedLengthByteSize { get; init; }

    /// <summary>
    /// Whether the length is given in bytes.
    /// </summary>
    bool IsLengthInBytes { get; set; }
}
