using System.Diagnostics.CodeAnalysis;

namespace SteelSeries.GG.DeviceModuleInterface.Serialization;

/// <summary>
/// Specifies the byte size of the class diretly.
///
/// This is used for Input and Output, which would generally be a packet size or similar.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class SerializableRecordAttribute : Attribute
{
    /// <summary>
    /// Gives the fixed byte size of the whole record, usually one packet.
    /// </summary>
    [field: MaybeNull]
    public required int ByteLength { get; init; }
}

/// <inheritdoc cref="ISerializationAttribute" />
public abstract class RecordSerializationBaseAttribute : Attribute, ISerializationAttribute
{
    /// <inheritdoc />
    public int StartByteIndex { get; init; }
}

/// <summary>
/// Specifies that a string is serializable at the given value offset. If a chunk index + tag list are provided, that
/// specified metadata is used to determine the chunk index to apply the value to on the chunk.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public class StringAttribute : RecordSerializationBaseAttribute
{
    /// <param name="startByteIndex">Start byte index</param>
    public StringAttribute(int startByteIndex)
    {
        StartByteIndex = startByteIndex;
    }

    /// <summary>
    /// Encoding type of the string
    /// </summary>
    [field: MaybeNull]
    public required SupportedStringEncodingType Encoding { get; init; }

    /// <summary>
    /// Number of bytes used for the string in the serialized data
    /// </summary>
    public required int ByteLength { get; init; }

    /// <summary>
    /// Generally set to false and the byte length is set to truncate the string in the serialized data (but the
    /// field in code will be unaffected). You can also set the property to the exact number of bytes you want to
    /// include and the string will be truncated when serializing or padded with null bytes when the string is
    /// shorter. Parsing still truncates.
    /// true -
    ///     Byte length (+Null) = maximum length the model will serialize for the property (padded with nulls
    ///     if the string is shorter). Does not cause the output byte length to increase.
    /// false -
    ///     Byte length is used to truncate the string in the serialized output. The output string length
    ///     + the byte length. The model's property member is unaffected.
    /// </summary>
    [field: MaybeNull]
    public bool StringRequiresNullTermination { get; init; }
}
