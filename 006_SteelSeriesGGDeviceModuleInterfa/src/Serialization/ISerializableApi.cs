using System.Collections.Frozen;
using SteelSeries.GG.DeviceIO.Models;

namespace SteelSeries.GG.DeviceModuleInterface.Serialization;

/// <summary>
/// An api that can be serialized to and deserialized from device chunks.
/// </summary>
/// <typeparam name="T">The serialization context type</typeparam>
public interface ISerializableApi<in T> where T : DeviceSerializationContext
{
    /// <summary>
    /// Serialize this item to an output buffer
    /// </summary>
    /// <param name="context">The implemented context interface</param>
    /// <param name="data">The serialized chunks</param>
    /// <returns></returns>
    bool Serialize(T context, out DeviceChunk[] data);

    /// <summary>
    /// Deserialize a provided buffer
    /// </summary>
    /// <param name="data"></param>
    /// <param name="context">The implemented context interface</param>
    /// <returns></returns>
    bool Deserialize(DeviceChunk[] data, T context);

    /// <summary>
    /// Identifier of serializable api
    /// </summary>
    string Identifier { get; init; }
}
