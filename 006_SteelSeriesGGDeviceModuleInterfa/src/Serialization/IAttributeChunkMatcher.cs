using SteelSeries.GG.DeviceIO.Models;

namespace SteelSeries.GG.DeviceModuleInterface.Serialization;

/// <summary>
/// Interface used to indicate an attribute has some conditional logic based on the chunk index
/// </summary>
public interface IAttributeChunkMatcher
{
    /// <summary>
    /// Returns true when this attribute applies to the chunk at the given index carrying the given
    /// tag.
    /// </summary>
    bool MatchesChunk(int chunkIndex, string chunkTag);
}
