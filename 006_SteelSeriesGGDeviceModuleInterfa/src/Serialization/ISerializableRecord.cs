using System;
using SteelSeries.GG.DeviceIO.Models;

namespace SteelSeries.GG.DeviceModuleInterface.Serialization;

/// <summary>
/// Defines a record type that supports serialization to and deserialization from a binary buffer.
/// </summary>
public interface ISerializableRecord
{
    /// <summary>
    /// Serializes the current instance into the provided buffer.
    /// </summary>
    /// <param name="buffer">A buffer where the serialized data will be written.</param>
    void SerializeToBuffer(Span<byte> buffer);

    /// <summary>
    /// Deserializes the data from the provided buffer into the current instance.
    /// </summary>
    /// <param name="buffer">A buffer containing the serialized data.</param>
    void DeserializeFromBuffer(ReadOnlySpan<byte> buffer);
}
