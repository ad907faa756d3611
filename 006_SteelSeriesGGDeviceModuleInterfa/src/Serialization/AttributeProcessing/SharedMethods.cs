/*
 * Reads the fixed byte size of a nested record type from the SerializableRecord attribute on the
 * member's declared type, for both record writing and reading.
 */
using System.Reflection;
using SteelSeries.GG.DeviceModuleInterface.Serialization.Exceptions;

namespace SteelSeries.GG.DeviceModuleInterface.Serialization.AttributeProcessing;

internal static class SharedMethods
{
    internal static int GetRecordLength(this ICallMetadata metadata)
    {
        var serializableRecordAttribute = metadata.MemberType.GetCustomAttribute<SerializableRecordAttribute>();

        // A missing attribute and a ByteLength of zero or less are both configuration errors, so
        // every returned length is at least 1.
        if (serializableRecordAttribute is null || serializableRecordAttribute.ByteLength <= 0)
        {
            throw new SerializationConfigurationException(string.Format(
                "Member {0} with an Object, InputObject, or OutputObject attribute must be a record with the SerializableRecord attribute and a ByteLength greater than zero",
                metadata.MemberName), metadata);
        }

        return serializableRecordAttribute.ByteLength;
    }
}
