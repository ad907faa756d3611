namespace SteelSeries.GG.DeviceModuleInterface.Serialization;

/// <summary>
/// Marker interface to indicate that this is a serialization mapping attribute.
/// <para>The attribute itself contains a number of properties.</para>
/// <ol>
///     <li>
///     <see cref="StartByteIndex" /> : The byte within the 64-byte chunk to start writing to. This should also be
///         considered the ChunkId.
///     </li>
/// </ol>
/// </summary>
public interface ISerializationAttribute
{
    /// <summary>
    /// The byte within the 64-byte chunk to start writing to. This should also be considered the ChunkId.
    /// </summary>
    int StartByteIndex { get; init; }
}
