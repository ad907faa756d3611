/*
 * Exception for invalid serialization setup that can carry call metadata. Its metadata
 * constructors build the same "Exception serializing member ..." prefix from the member and
 * top-level type names and keep the metadata in the matching property. The plain constructors set
 * neither metadata property.
 */
using SteelSeries.GG.DeviceModuleInterface.Serialization.AttributeProcessing;

namespace SteelSeries.GG.DeviceModuleInterface.Serialization.Exceptions;

public class SerializationConfigurationException : Exception
{
    public ICallMetadata? Metadata { get; init; }
    public ICallMetadataWithoutMemberType? MetadataWithoutMemberType { get; init; }

    public SerializationConfigurationException() : base()
    {
    }

    public SerializationConfigurationException(string message) : base(message)
    {
    }

    public SerializationConfigurationException(string message, Exception innerException) : base(message, innerException)
    {
    }

    public SerializationConfigurationException(string message, ICallMetadata metadata) : base(PrefixMessage(message, metadata))
    {
        Metadata = metadata;
    }

    /// <summary>
    /// Without a member type, the parenthesised type name is dropped from the prefix. For example:
    /// "Exception serializing member Level of type Mouse: ".
    /// </summary>
    public SerializationConfigurationException(string message, ICallMetadataWithoutMemberType metadataWithoutMemberType) : base(PrefixMessageNoMemberType(message, metadataWithoutMemberType))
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
