using SteelSeries.GG.DeviceModuleInterface.Serialization.AttributeProcessing;

namespace SteelSeries.GG.DeviceModuleInterface.Serialization;

/// <inheritdoc cref="ISerializationAttribute" />
public abstract class ApiSerializationBaseAttribute : Attribute, ISerializationAttribute, IAttributeChunkMatcher
{
    /// <inheritdoc />
    public int StartByteIndex { get; init; }

    /// <summary>
    /// Checks if the specified chunk index and tag matches the chunk selector for this attribute
    /// </summary>
    /// <param name="chunkIndex">Chunk index to check for a match against this chunk selector</param>
    /// <param name="chunkTag">Chunk tag to check for a match against this chunk selector</param>
    /// <returns><b>true</b> if the values match this chunk selector otherwise <b>false</b></returns>
    public abstract bool MatchesChunk(int chunkIndex, string chunkTag);
}
