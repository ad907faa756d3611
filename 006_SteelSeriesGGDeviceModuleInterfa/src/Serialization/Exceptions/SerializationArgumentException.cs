/*
 * Exception raised while serializing a model that can carry call metadata. The two metadata
 * constructors prefix the message with the member name, optionally the member's type, and the
 * top-level type name. They store the metadata in the matching property and leave the other one
 * null.
 */
using SteelSeries.GG.DeviceModuleInterface.Serialization.AttributeProcessing;

namespace SteelSeries.GG.DeviceModuleInterface.Serialization.Exceptions;

public class SerializationArgumentException : Exception
{
    public ICallMetadata? Metadata { get; init; }
    public ICallMetadataWithoutMemberType? MetadataWithoutMemberType { get; init; }

    public SerializationArgumentException() : base()
    {
    }

    public SerializationArgumentException(string message) : base(message)
    {
    }

    public SerializationArgumentException(string message, Exception innerException) : base(message, innerException)
    {
    }

    /// <summary>
    /// For a member named Level of type Int32 on a model Mouse, the message becomes "Exception
    /// serializing member Level (Int32) of type Mouse: " followed by the given message.
    /// </summary>
    public SerializationArgumentException(string message, ICallMetadata metadata) : base(PrefixMessage(message, metadata))
    {
        Metadata = metadata;
    }

    public SerializationArgumentException(string message, ICallMetadataWithoutMemberType metadataWithoutMemberType) : base(PrefixMessageNoMemberType(message, metadataWithoutMemberType))
    {
        MetadataWithoutMemberType = metadataWithoutMemberType;
    }

    private static string PrefixMessageNoMemberType(string message, ICallMetadataWithoutMemberType metadata)
    {
        return $"Exception serializing member {metadata.MemberName} of type {metadata.TopLevelType.Name}: {message}";
    }

    private static string PrefixMessage(string message, ICallMetadata metadata)
    {
        return $"Exception serializing member {metadata.MemberName} ({metadata.MemberType.Name}) of type {metadata.TopLevelType.Name}: {message}";
    }
}
