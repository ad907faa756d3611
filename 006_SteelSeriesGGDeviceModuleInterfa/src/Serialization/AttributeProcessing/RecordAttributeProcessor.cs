/*
 * Maps an object's public instance fields and properties to fixed byte offsets in a buffer, driven
 * by a Primitive, String, Array or Object attribute on each member. Writing walks fields, then
 * properties, and encodes each attributed value from its StartByteIndex onward through
 * EncodingMethods. Reading walks them in the same order, decodes from that offset through
 * DecodingMethods and stores the result back through reflection. Object members are nested records
 * whose byte span length comes from the SerializableRecord attribute on their type. Attribute
 * lookups and record lengths sit in concurrent dictionaries shared by every call on the same
 * processor instance.
 */
using System.Collections.Concurrent;
using System.Collections.Frozen;
using System.Reflection;
using SteelSeries.GG.DeviceModuleInterface.Serialization.Exceptions;

namespace SteelSeries.GG.DeviceModuleInterface.Serialization.AttributeProcessing;

/// <summary>
/// Members carrying none of the four attributes are ignored in both directions; a member carrying
/// several is handled by the first of Primitive, String, Array, Object.
/// </summary>
public class RecordAttributeProcessor
{
    /// <summary>
    /// Filled with the member's start byte index and the total length of the input buffer, not the
    /// length left after that index.
    /// </summary>
    private const string NotEnoughBufferFormatString = "Not enough buffer to fetch member at start byte index {0}. Remaining length: {1}";
    /// <summary>
    /// Keyed by MemberInfo, so each field or property is scanned for attributes once per processor;
    /// the tuple holds whether any attribute is present plus each attribute or null.
    /// </summary>
    private readonly ConcurrentDictionary<MemberInfo, (bool IncludedForSerialization, PrimitiveAttribute?, StringAttribute?, ArrayAttribute?, ObjectAttribute?)> _memberRecordAttributeCache = new();
    /// <summary>
    /// Keyed by the Object member's declared type, holding the SerializableRecord byte length read
    /// the first time a member of that type is written.
    /// </summary>
    private readonly ConcurrentDictionary<Type, int> _recordByteLengths = new();

    /// <summary>
    /// Fields are written before properties, so if two members claim overlapping byte ranges the
    /// later write is what stays in the buffer; every member's offset must lie inside the buffer
    /// the caller supplies.
    /// </summary>
    public void ProcessOutputAttributes(object instance, Span<byte> buffer)
    {
        ProcessFieldOutputAttributes(instance, buffer);
        ProcessPropertyOutputAttributes(instance, buffer);
    }

    /// <summary>
    /// Mirrors the write order: fields are filled from the buffer first, then properties, each from
    /// its own start offset; the buffer is only read.
    /// </summary>
    public void ProcessInputAttributes(object instance, ReadOnlySpan<byte> buffer)
    {
        ProcessFieldInputAttributes(instance, buffer);
        ProcessPropertyInputAttributes(instance, buffer);
    }

    private void ProcessFieldOutputAttributes(object instance, Span<byte> buffer)
    {
        var instanceType = instance.GetType();
        var fields = instanceType.GetFields(BindingFlags.Instance | BindingFlags.Public);
        foreach (var field in fields)
        {
            // The factory runs only on the first lookup for this field; later calls reuse the
            // cached tuple.
            var attributes = _memberRecordAttributeCache.GetOrAdd(field, fieldKey => GetRecordAttributes(fieldKey));

            if (!attributes.IncludedForSerialization)
            {
                continue;
            }

            // Reads the current field value by name through reflection; a null value is skipped
            // when writing and leaves its bytes in the buffer unchanged.
            var value = instanceType.InvokeMember(field.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetField, null, instance, null);

            var metadata = new CallMetadata(instanceType, field.Name, field.FieldType);
            WriteValueWithRecordAttributeToByteSpan(value, buffer, attributes, metadata);
        }
    }

    private void ProcessPropertyOutputAttributes(object instance, Span<byte> buffer)
    {
        var instanceType = instance.GetType();
        var props = instanceType.GetProperties(BindingFlags.Instance | BindingFlags.Public);
        foreach (var prop in props)
        {
            var attributes = _memberRecordAttributeCache.GetOrAdd(prop, propKey => GetRecordAttributes(propKey));
            if (!attributes.IncludedForSerialization)
            {
                continue;
            }

            var value = instanceType.InvokeMember(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.GetProperty, null, instance, null);

            var metadata = new CallMetadata(instanceType, prop.Name, prop.PropertyType);
            WriteValueWithRecordAttributeToByteSpan(value, buffer, attributes, metadata);
        }
    }

    private void ProcessFieldInputAttributes(object instance, ReadOnlySpan<byte> buffer)
    {
        var instanceType = instance.GetType();
        var fields = instanceType.GetFields(BindingFlags.Instance | BindingFlags.Public);
        foreach (var field in fields)
        {
            var attributes = _memberRecordAttributeCache.GetOrAdd(field, fieldKey => GetRecordAttributes(fieldKey));
            var includedForSerialization = _memberRecordAttributeCache.GetOrAdd(field, fieldKey => GetRecordAttributes(fieldKey)).IncludedForSerialization;
            
            if (!includedForSerialization)
            {
                continue;
            }

            var metadata = new CallMetadata(instanceType, field.Name, field.FieldType);
            // For an Object member the GetField flag lets the existing nested record be read from
            // the field and reused.
            var result = FetchResultValue(instance, attributes, BindingFlags.GetField, buffer, metadata);
            
            // Stores the decoded value into the field through reflection, replacing whatever it
            // held.
            instanceType.InvokeMember(field.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.SetField, null, instance, [result]);
        }
    }
    
    private void ProcessPropertyInputAttributes(object instance, ReadOnlySpan<byte> buffer)
    {
        var instanceType = instance.GetType();
        var props = instanceType.GetProperties(BindingFlags.Instance | BindingFlags.Public);
        foreach (var prop in props)
        {
            var attributes = _memberRecordAttributeCache.GetOrAdd(prop, propKey => GetRecordAttributes(propKey));
            var includedForSerialization = _memberRecordAttributeCache.GetOrAdd(prop, propKey => GetRecordAttributes(propKey)).IncludedForSerialization;
            
            if (!includedForSerialization)
            {
                continue;
            }

            var metadata = new CallMetadata(instanceType, prop.Name, prop.PropertyType);
            // Same as for fields, but GetProperty is passed so a nested record is read through the
            // property getter.
            var result = FetchResultValue(instance, attributes, BindingFlags.GetProperty, buffer, metadata);
            
            instanceType.InvokeMember(prop.Name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.SetProperty, null, instance, [result]);
        }
    }

    /// <summary>
    /// Picks one decoder by the precedence Primitive, String, Array, Object and hands it the buffer
    /// sliced at the member's start index, so the decoder sees that member's first byte at offset
    /// 0.
    /// </summary>
    private static object? FetchResultValue(
        object instance,
        (bool IncludedForSerialization, PrimitiveAttribute? Primitive, StringAttribute? String, ArrayAttribute? Array, ObjectAttribute? Object) attributes,
        BindingFlags bindingFlag,
        ReadOnlySpan<byte> buffer,
        ICallMetadata metadata)
    {
        object? result = null;

        // The member's start byte index, taken with the same precedence as the branches below. It
        // is null only for members without attributes, which the callers have already skipped.
        var startByteIndex = attributes.Primitive?.StartByteIndex ??
                     attributes.String?.StartByteIndex ??
                     attributes.Array?.StartByteIndex ??
                     attributes.Object?.StartByteIndex;

        // Example: with a 16-byte buffer, a member at index 16 throws here, reporting start byte
        // index 16 and remaining length 16, while index 15 passes this check.
        if (startByteIndex >= buffer.Length)
        {
            throw new SerializationArgumentException(string.Format(NotEnoughBufferFormatString, startByteIndex, buffer.Length),
                metadata);
        }

        if (attributes.Primitive is not null)
        {
            result = DecodingMethods.GetPrimitiveFromByteSpan(buffer[attributes.Primitive.StartByteIndex..], metadata);
        }
        else if (attributes.String is not null)
        {
            result = DecodingMethods.GetStringFromBuffer(buffer[attributes.String.StartByteIndex..], attributes.String.Encoding, attributes.String.ByteLength, metadata);
        }
        else if (attributes.Array is not null)
        {
            result = DecodingMethods.GetArrayFromByteSpanMaybeReadLength(buffer[attributes.Array.StartByteIndex..], attributes.Array, metadata);
        }
        else if (attributes.Object is not null)
        {
            // Object members get the unsliced buffer plus their start index, because the nested
            // record is cut out further down using its declared length.
            result = DeserializeRecordIntoMember(instance, bindingFlag, buffer, attributes.Object.StartByteIndex, metadata);
        }
        
        return result;
    }

    /// <summary>
    /// IncludedForSerialization is true when at least one of the four attributes is present; the
    /// attributes themselves are kept so the encode and decode branches can test them in precedence
    /// order.
    /// </summary>
    private static (bool IncludedForSerialization, PrimitiveAttribute? Primitive, StringAttribute? String, ArrayAttribute? Array, ObjectAttribute? Object) GetRecordAttributes(MemberInfo memberInfo)
    {
        var primitiveAttribute = memberInfo.GetCustomAttribute<PrimitiveAttribute>();
        var stringAttribute = memberInfo.GetCustomAttribute<StringAttribute>();
        var arrayAttribute = memberInfo.GetCustomAttribute<ArrayAttribute>();
        var objectAttribute = memberInfo.GetCustomAttribute<ObjectAttribute>();

        return (primitiveAttribute is not null ||
                stringAttribute is not null ||
                arrayAttribute is not null ||
                objectAttribute is not null,
            primitiveAttribute,
            stringAttribute,
            arrayAttribute,
            objectAttribute);
    }

    private void WriteValueWithRecordAttributeToByteSpan(
        object? value,
        Span<byte> buffer,
        (bool IncludedForSerialization, PrimitiveAttribute? Primitive, StringAttribute? String, ArrayAttribute? Array, ObjectAttribute? Object) attributes,
        CallMetadata metadata)
    {
        // A null member value writes nothing, so the bytes already at that offset stay as they
        // were.
        if (value is null)
        {
            return;
        }
        
        if (attributes.Primitive is not null)
        {
            EncodingMethods.WritePrimitiveToByteSpan(value, buffer[attributes.Primitive.StartByteIndex..], metadata);
        } 
        else if (attributes.String is not null)
        {
            // A String attribute on a member whose value is not a string is a configuration error
            // and stops the whole write with an exception.
            if (value is not string stringValue)
            {
                throw new SerializationConfigurationException(string.Format("String attribute applied to a non-string value from member {0}", metadata.MemberName), metadata);
            }
            
            EncodingMethods.WriteStringToByteSpan(
                stringValue,
                buffer[attributes.String.StartByteIndex..], 
                attributes.String.Encoding,
                attributes.String.StringRequiresNullTermination,
                attributes.String.ByteLength,
                metadata);
        } 
        else if (attributes.Array is not null)
        {
            EncodingMethods.WriteArrayToByteSpan(value, attributes.Array, buffer[attributes.Array.StartByteIndex..], attributes.Array.MaximumLength, attributes.Array.PrependedLengthByteSize, metadata);
        } 
        else if (attributes.Object is not null)
        {
            // The length is cached per declared member type after the first lookup; a type without
            // a positive SerializableRecord ByteLength throws from GetRecordLength instead.
            var recordLength = _recordByteLengths.GetOrAdd(metadata.MemberType, memberTypeKey => metadata.GetRecordLength());
            // Slicing to exactly the record length keeps the nested write inside its own bytes;
            // Slice throws ArgumentOutOfRangeException when start plus length runs past the
            // buffer, e.g. start 12 with length 8 in a 16-byte buffer.
            EncodingMethods.WriteRecordToByteSpan(value, buffer.Slice(attributes.Object.StartByteIndex, recordLength), metadata);
        }
    }

    /// <summary>
    /// Returns the object passed to FetchByteSpanIntoRecord, which the caller then assigns back to
    /// the member.
    /// </summary>
    private static object DeserializeRecordIntoMember(object instance, BindingFlags getterFlag, ReadOnlySpan<byte> buffer, int startByteIndex, ICallMetadata metadata)
    {
        var instanceType = instance.GetType();
        var recordLength = metadata.GetRecordLength();
        
        // Reuses the member's current value when it is not null; otherwise a fresh instance of the
        // declared member type is created, which needs a parameterless constructor.
        var member = instanceType.InvokeMember(
                         metadata.MemberName,
                         BindingFlags.Instance | BindingFlags.Public | getterFlag,
                         binder: null,
                         instance,
                         []) ??
                     Activator.CreateInstance(metadata.MemberType) ??
                     throw new InvalidOperationException(
                         $"Unable to create new instance of type {metadata.MemberType} for member {metadata.MemberName}.  Ensure the type has a parameterless constructor");

        // The decoder gets the buffer from the record's start to its end plus the declared length
        // as a separate argument; here the length is read on every call rather than taken from the
        // cache.
        DecodingMethods.FetchByteSpanIntoRecord(member, buffer.Slice(startByteIndex), recordLength, metadata);

        return member;
    }
}
