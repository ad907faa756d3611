using System.Collections.Concurrent;
using System.Reflection;
using SteelSeries.GG.DeviceIO.Models;
using SteelSeries.GG.DeviceModuleInterface.Serialization.Exceptions;

namespace SteelSeries.GG.DeviceModuleInterface.Serialization.AttributeProcessing;

/// <summary>
/// Processes output attributes applied to members of serializable types
/// </summary>
/// <typeparam name="T">Serializer context type</typeparam>
public class OutputAttributeProcessor<T> where T : DeviceSerializationContext
{
    // Cache member output attribute info and whether a given member has any output attributes applied
    private readonly ConcurrentDictionary<MemberInfo, (bool, ApiOutputPrimitiveBaseAttribute, ApiOutputStringBaseAttribute, ApiOutputArrayBaseAttribute, ApiOutputObjectBaseAttribute)> _memberOutputAttributeCache = new ConcurrentDictionary<MemberInfo, (bool, ApiOutputPrimitiveBaseAttribute, ApiOutputStringBaseAttribute, ApiOutputArrayBaseAttribute, ApiOutputObjectBaseAttribute)>();
    
    // Cache whether given method with output attribute can be called with no parameters or single parameter of serializer context
    private readonly ConcurrentDictionary<MethodInfo, int> _methodOutputParameterCheckResults = new ConcurrentDictionary<MethodInfo, int>();
    
    // Cache byte lengths of records
    private readonly ConcurrentDictionary<Type, int> _recordByteLengths = new ConcurrentDictionary<Type, int>();

    // Cache info about tagging to support chunk span tagged arrays
    private readonly ConcurrentDictionary<string, (OutputArrayChunkSpanTaggedAttribute?, MemberInfo?)> _tagToChunkSpanArrayCache =
        new ConcurrentDictionary<string, (OutputArrayChunkSpanTaggedAttribute?, MemberInfo?)>();

    // Whether the tag lookup table has been built
    private bool _tagToChunkSpanCached;
    
    /// <summary>
    /// Processes output attributes for serialization
    /// </summary>
    /// <param name="instance">Instance of the class that will have output attributes processed</param>
    /// <param name="context">The serializer context</param>
    /// <param name="chunks">The memory for which to populate with the full array of output chunks</param>
    public void ProcessOutputAttributes(object instance, T context, Span<DeviceChunk> chunks)
    {
        // Fields, then properties, then methods always write into the same chunk span in this
        // fixed order.
        ProcessFieldOutputAttributes(instance, chunks);
        ProcessPropertyOutputAttributes(instance, chunks);
        ProcessMethodOutputAttributes(instance, context, chunks);
    }

    /// <summary>
    /// Performs pre-serialization actions
    /// This is exposed separately so it can be called automatically prior to chunk allocation in SerializeFromInstance,
    /// or manually as a dependency for a custom PreSerializeFunc to allow static structures to be defined by the custom PreSerializeFunc that
    /// are dependent on actually executing the output attribute processing
    /// </summary>
    /// <param name="instance">Instance of the class that will have pre-serialization actions performed</param>
    public void PreSerialize(object instance)
    {
        var type = instance.GetType();

        // The tag table is built only once per processor, from the type of the first instance
        // passed in. Later instances of other types do not add their tags.
        if (!_tagToChunkSpanCached)
        {
            // The same binding flags as output processing, so a non-public tagged member is
            // registered too.
            foreach (var memberInfo in type.GetMembers(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (memberInfo.MemberType == MemberTypes.Field || memberInfo.MemberType == MemberTypes.Property ||
                    memberInfo.MemberType == MemberTypes.Method)
                {
                    var chunkSpanAttr = memberInfo.GetCustomAttribute<OutputArrayChunkSpanTaggedAttribute>();

                    if (chunkSpanAttr != null)
                    {
                        // If two members share a RequiredTag, the member enumerated last
                        // overwrites the earlier entry.
                        _tagToChunkSpanArrayCache[chunkSpanAttr.RequiredTag] = (chunkSpanAttr, memberInfo);
                    }
                }
            }

            _tagToChunkSpanCached = true;
        }
    }
    
    /// <summary>
    /// Determines the report info based on OutputArrayChunkSpanTagged
    /// </summary>
    /// <param name="instance">Instance of the underlying serializable object</param>
    /// <param name="outputType">Report type for the output report type</param>
    /// <param name="inputType">Report type for the input report type, or null for none</param>
    /// <param name="chunkTag">The tag which identifies the group of chunks</param>
    /// <param name="context">The serialization context</param>
    /// <returns>The report info for the group of chunks</returns>
    public ReportInfo<T> ChunksForArrayChunkSpan(object instance, ReportType outputType, ReportType? inputType, string chunkTag, T context)
    {
        // Calculate required number of chunks
        return new ReportInfo<T>()
        {
            OutputType = outputType,
            InputType = inputType,
            Tag = chunkTag,
            NumChunks = NumChunksForArrayChunkSpan(instance, outputType, inputType, chunkTag, context)
        };
    }

    /// <summary>
    /// Process Output attributes applied to fields of the instance object
    /// </summary>
    /// <param name="instance">The instance object</param>
    /// <param name="chunks">The chunks to fill in</param>
    private void ProcessFieldOutputAttributes(object instance, Span<DeviceChunk> chunks)
    {
        var instanceType = instance.GetType();
        // Includes static and non-public fields, so a private or static field with an output
        // attribute is serialized too.
        var memberInfos = instanceType.GetFields(
            BindingFlags.Instance |
            BindingFlags.Static |
            BindingFlags.Public |
            BindingFlags.NonPublic
        );

        foreach (var fieldInfo in memberInfos)
        {
            // The attribute lookup is cached per MemberInfo, so reflection over custom attributes
            // happens once per member for the lifetime of this processor.
            var (hasOutputAttribute, outputPrimitive, outputString, outputArray, outputObject) =
                    _memberOutputAttributeCache.GetOrAdd(fieldInfo, fieldKey => GetOutputAttributes(fieldKey));

            if (hasOutputAttribute)
            {
                var value = instanceType.InvokeMember(
                    fieldInfo.Name,
                    BindingFlags.Instance |
                    BindingFlags.Static |
                    BindingFlags.Public |
                    BindingFlags.NonPublic |
                    BindingFlags.GetField,
                    null,
                    instance,
                    null
                );

                var metadata = new CallMetadata(instanceType, fieldInfo.Name, fieldInfo.FieldType);
                WriteValueWithOutputAttributeToChunks(value, chunks, (outputPrimitive, outputString, outputArray, outputObject), metadata);
            }
        }
    }

    /// <summary>
    /// Process Output attributes applied to properties of the instance object
    /// </summary>
    /// <param name="instance">The instance object</param>
    /// <param name="chunks">The chunks to fill in</param>
    private void ProcessPropertyOutputAttributes(object instance, Span<DeviceChunk> chunks)
    {
        var instanceType = instance.GetType();
        var memberInfos = instanceType.GetProperties(
            BindingFlags.Instance |
            BindingFlags.Static |
            BindingFlags.Public |
            BindingFlags.NonPublic
        );
        foreach (var propertyInfo in memberInfos)
        {
            var (hasOutputAttribute, outputPrimitive, outputString, outputArray, outputObject) =
                    _memberOutputAttributeCache.GetOrAdd(propertyInfo, propKey => GetOutputAttributes(propKey));

            if (hasOutputAttribute)
            {
                var value = instanceType.InvokeMember(
                    propertyInfo.Name,
                    BindingFlags.Instance |
                    BindingFlags.Static |
                    BindingFlags.Public |
                    BindingFlags.NonPublic |
                    BindingFlags.GetProperty,
                    null,
                    instance,
                    null
                );

                var metadata = new CallMetadata(instanceType, propertyInfo.Name, propertyInfo.PropertyType);
                WriteValueWithOutputAttributeToChunks(value, chunks, (outputPrimitive, outputString, outputArray, outputObject), metadata);
            }
        }
    }

    /// <summary>
    /// Returns 0 for a call with no arguments and 1 for a call that passes the context. Any other
    /// shape throws, so callers only ever see 0 or 1 cached.
    /// </summary>
    private static int CheckOutputMethodParameters(Type topLevelType, MethodInfo method)
    {
        var parameters = method.GetParameters();
        var callMetaData = new CallMetadataWithoutMemberType(topLevelType, method.Name);
        
        if (parameters.Length == 0)
        {
            // No parameters is valid for an output method
            return 0;
        }
        else if (parameters.Length == 1 && parameters[0].ParameterType.IsAssignableTo(typeof(DeviceSerializationContext)))
        {
            // Single parameter that is serialization context is valid provided the parameter type is the same as the serialization context is instantiated with
            var baseType = topLevelType;
            // Walks up from the serializable type to the first generic type in its base chain. The
            // context parameter type must be one of that type's generic arguments.
            while (baseType != null && !baseType.IsGenericType)
            {
                baseType = baseType.BaseType;
            }

            // This is reached only when no type in the chain is generic, which leaves no context
            // type to compare against.
            if (baseType == null)
            {
                throw new InvalidOperationException("Unable to find generic base type of serializable API");
            }
            else if (baseType.GenericTypeArguments.Contains(parameters[0].ParameterType))
            {
                // remember that invocation should use the context as a parameter of the invocation
                return 1;
            }
            else
            {
                throw new SerializationConfigurationException("Methods marked with an Output attribute that have a single parameter must conform to that parameter being the serialization context type", callMetaData);
            }
        }
        else
        {
            // Too many parameters, not allowed for an output method
            throw new SerializationConfigurationException("Methods marked with an Output attribute must have no parameters or a single parameter of type T where T is the serialization context type", callMetaData);
        }
    }

    /// <summary>
    /// Process Output attributes applied to methods of the instance object
    /// </summary>
    /// <param name="instance">The instance object</param>
    /// <param name="chunks">The chunks to fill in</param>
    private void ProcessMethodOutputAttributes(object instance, T context, Span<DeviceChunk> chunks)
    {
        var type = instance.GetType();

        var memberInfos = type.GetMethods(
            BindingFlags.Instance |
            BindingFlags.Static |
            BindingFlags.Public |
            BindingFlags.NonPublic
        );
        foreach (var methodInfo in memberInfos)
        {
            var (hasOutputAttribute, outputPrimitive, outputString, outputArray, outputObject) =
                    _memberOutputAttributeCache.GetOrAdd(methodInfo, methodKey => GetOutputAttributes(methodKey));

            if (hasOutputAttribute)
            {
                object? value = null;
                
                // If the method takes the serialization context as its parameter, the context is supplied to the method call
                var numParams = _methodOutputParameterCheckResults.GetOrAdd(methodInfo, methodKey => CheckOutputMethodParameters(type, methodKey));
                if (numParams == 0)
                {
                    value = type.InvokeMember(
                        methodInfo.Name,
                        BindingFlags.Instance |
                        BindingFlags.Static |
                        BindingFlags.Public |
                        BindingFlags.NonPublic |
                        BindingFlags.InvokeMethod,
                        null,
                        instance,
                        null
                    );
                }
                else if (numParams == 1)
                {
                    value = type.InvokeMember(
                        methodInfo.Name,
                        BindingFlags.Instance |
                        BindingFlags.Static |
                        BindingFlags.Public |
                        BindingFlags.NonPublic |
                        BindingFlags.InvokeMethod,
                        null,
                        instance,
                        new object[] { context }
                    );
                }
                else
                {
                    throw new SerializationConfigurationException($"Invalid number of parameters in method with output attribute applied: {numParams}", new CallMetadataWithoutMemberType(type, methodInfo.Name));
                }
                
                // A null result from a method is skipped. Field and property values are passed on
                // even when null.
                if (value != null)
                {
                    // Metadata uses the runtime type of the returned value rather than the
                    // declared return type, so the record-length cache is keyed by that runtime
                    // type.
                    var metadata = new CallMetadata(type, methodInfo.Name, value.GetType());
                    WriteValueWithOutputAttributeToChunks(value, chunks, (outputPrimitive, outputString, outputArray, outputObject), metadata);
                }
            }
        }
    }
    
    /// <summary>
    /// Writes a value to chunks determine by the Output attribute applied
    /// </summary>
    /// <param name="value">The value to write</param>
    /// <param name="chunks">The chunks to write to</param>
    /// <param name="attributes">The attributes to read</param>
    /// <param name="metadata">Metadata about the type that the value originates from</param>
    private void WriteValueWithOutputAttributeToChunks(object value, Span<DeviceChunk> chunks, (ApiOutputPrimitiveBaseAttribute?, ApiOutputStringBaseAttribute?, ApiOutputArrayBaseAttribute?, ApiOutputObjectBaseAttribute?) attributes, CallMetadata metadata)
    {
        var (primitive, str, arr, obj) = attributes;
        
        // Only one attribute kind is applied, in the order primitive, string, array, object. A
        // member that carries several kinds is written by the first non-null one only.
        if (primitive != null)
        {
            EncodingMethods.WritePrimitiveToChunks(value, primitive, chunks, metadata);
        }
        else if (str != null)
        {
            EncodingMethods.WriteStringToChunks(value, str, chunks, metadata);
        }
        else if (arr != null)
        {
            EncodingMethods.WriteArrayToChunks(value, arr, chunks, metadata);
        }
        else if (obj != null)
        {
            // Record length is computed once per member type and reused. The first call's metadata
            // decides the value for every later member of that type.
            var recordLength = _recordByteLengths.GetOrAdd(metadata.MemberType, memberTypeKey => SharedMethods.GetRecordLength(metadata));
            EncodingMethods.WriteRecordToChunks(value, obj, recordLength, chunks, metadata);
        }
    }

    /// <summary>
    /// Reads the output attributes applied to a member and whether any of them is applied
    /// </summary>
    /// <param name="memberKey">The member to inspect</param>
    /// <returns>Whether any output attribute is applied, followed by each kind of output attribute or null</returns>
    private static (bool, ApiOutputPrimitiveBaseAttribute, ApiOutputStringBaseAttribute, ApiOutputArrayBaseAttribute, ApiOutputObjectBaseAttribute) GetOutputAttributes(MemberInfo memberKey)
    {
        var outputPrimitiveAttribute = memberKey
            .GetCustomAttribute<ApiOutputPrimitiveBaseAttribute>();
        var outputStringAttribute = memberKey
            .GetCustomAttribute<ApiOutputStringBaseAttribute>();
        var outputArrayAttribute = memberKey
            .GetCustomAttribute<ApiOutputArrayBaseAttribute>();
        var outputObjectAttribute = memberKey
            .GetCustomAttribute<ApiOutputObjectBaseAttribute>();
        // The flag is true when at least one kind of output attribute is present. Callers use it
        // to skip reading member values that have no output attribute.
        return (outputPrimitiveAttribute != null || outputStringAttribute != null || outputArrayAttribute != null || outputObjectAttribute != null, outputPrimitiveAttribute, outputStringAttribute, outputArrayAttribute, outputObjectAttribute);
    }

    /// <summary>Computes the number of output chunks declared for a chunk span array (OutputArrayChunkSpanTagged) by the given tag.</summary>
    /// <param name="instance">Serializable type instance</param>
    /// <param name="outputType">Report type for the output report type</param>
    /// <param name="inputType">Report type for the input report type, or null for none</param>
    /// <param name="chunkTag">The tag which identifies the group of chunks for which we are trying to generate output/input report payloads</param>
    /// <param name="context">The serializer context (should match the context that drives serialization)</param>
    /// <returns>The number of output chunks required to encode the full chunk span array (or 1 if array is null)</returns>
    /// <exception cref="InvalidOperationException">If ChunksForArrayChunkSpan or NumChunksForArrayChunkSpan is called when array tagged with the tag does not use OutputArrayChunkSpanTagged (e.g. not a byte array or other primitive array)</exception>
    private int NumChunksForArrayChunkSpan(object instance, ReportType outputType, ReportType? inputType, string chunkTag, T context)
    {
        var individualBufferSize = ReportCountExtensions.IndividualBufferSize(outputType, inputType, context);

        // A tag that PreSerialize never registered reads as an empty entry, so PreSerialize must
        // run first for a type that declares this tag.
        var (attr, memberInfo) =
            // Check lookup table built from availability of attribute before Process method is called
            _tagToChunkSpanArrayCache.GetValueOrDefault(chunkTag);

        // A missing entry, or one whose attribute or member is null, cannot be sized, so it is
        // reported as a wrong tag.
        if (attr == null || memberInfo == null)
        {
            throw new InvalidOperationException($"ChunksForArrayChunkSpan/NumChunksForArrayChunkSpan can only be called for a chunk tag that is actually used by an OutputArrayChunkSpanTagged attribute");
        }

        // For a method member this invokes the method only to learn its length. The method runs
        // again during ProcessOutputAttributes.
        var memberInfoArrayInstance = GetArrayInstanceFromTopLevelTypeInstance(instance, memberInfo, context);
        // Any non-array value, including null, is treated as one empty chunk so that a report is
        // still produced.
        if (memberInfoArrayInstance is not Array arrayInstance)
        {
            // Null case likely
            return 1; // one empty chunk
        }

        var maxLength = attr.MaximumLength;
        // The length limit is checked before the alignment check, so an oversized array is
        // reported even when the alignment is also invalid.
        if (arrayInstance.Length > maxLength)
        {
            throw new SerializationArgumentException($"Array from member {memberInfo.Name} is length {arrayInstance.Length}, exceeding maximum length {maxLength} specified in attribute", new CallMetadataWithoutMemberType(instance.GetType(), memberInfo.Name));
        }

        // Alignment is a divisor in the bytes-per-chunk calculation below, so zero or negative
        // values are rejected first.
        if (attr.Alignment <= 0)
        {
            throw new SerializationConfigurationException($"Invalid alignment value: {attr.Alignment}", new CallMetadataWithoutMemberType(instance.GetType(), memberInfo.Name));
        }

        var startByteIndex = attr.StartByteIndex;
        
        // We don't pad the end out to the right number of bytes since that would result in extra memcpys,
        // we'd rather pick out the correct bytes directly from the member data on assembly from chunks
        var numBytesPerChunk = (individualBufferSize - startByteIndex - attr.PrependedLengthByteSize - attr.PrependedOffsetByteSize) / attr.Alignment * attr.Alignment;

        // Assume array is array of primitives
        var elementSize =
            EncodingMethods.SizeOfElementOfType(arrayInstance.GetType().GetElementType(),
                new CallMetadataWithoutMemberType(instance.GetType(), memberInfo.Name));

        // Integer division drops any partial element. Continuing the example, an element size of 2
        // gives 56 / 2 = 28 elements per chunk.
        var numElementsPerChunk = numBytesPerChunk / elementSize;
        // Decimal division followed by Ceiling rounds up, so a partial last chunk still counts.
        // For example, 100 elements at 28 per chunk need ceil(3.57) = 4 chunks. An empty array
        // gives 0 chunks, while a null value returns 1 above.
        return (int)Math.Ceiling((decimal)arrayInstance.Length / numElementsPerChunk);
    }

    private object? GetArrayInstanceFromTopLevelTypeInstance(object instance, MemberInfo memberInfo, T context)
    {
        // We don't need the value of the output method within the type - we only need the length property to fit into the correct number of chunks
        var type = instance.GetType();
        switch (memberInfo.MemberType)
        {
            case MemberTypes.Field:
                return type.InvokeMember(
                    memberInfo.Name,
                    BindingFlags.Instance |
                    BindingFlags.Static |
                    BindingFlags.Public |
                    BindingFlags.NonPublic |
                    BindingFlags.GetField,
                    null,
                    instance,
                    null
                );

            case MemberTypes.Property:
                return type.InvokeMember(
                    memberInfo.Name,
                    BindingFlags.Instance |
                    BindingFlags.Static |
                    BindingFlags.Public |
                    BindingFlags.NonPublic |
                    BindingFlags.GetProperty,
                    null,
                    instance,
                    null
                );

            case MemberTypes.Method:
                // Shares the parameter-shape cache with ProcessMethodOutputAttributes, so both
                // paths invoke the method with the same argument list.
                var numParams = _methodOutputParameterCheckResults.GetOrAdd((MethodInfo)memberInfo, methodKey => CheckOutputMethodParameters(type, (methodKey)));
                if (numParams == 0)
                {
                    return type.InvokeMember(
                        memberInfo.Name,
                        BindingFlags.Instance |
                        BindingFlags.Static |
                        BindingFlags.Public |
                        BindingFlags.NonPublic |
                        BindingFlags.InvokeMethod,
                        null,
                        instance,
                        null
                    );
                }
                else if (numParams == 1)
                {
                    return type.InvokeMember(
                        memberInfo.Name,
                        BindingFlags.Instance |
                        BindingFlags.Static |
                        BindingFlags.Public |
                        BindingFlags.NonPublic |
                        BindingFlags.InvokeMethod,
                        null,
                        instance,
                        new object[] { context }
                    );
                }
                else
                {
                    throw new SerializationConfigurationException($"Invalid number of parameters in method with output attribute applied: {numParams}", new CallMetadataWithoutMemberType(type, memberInfo.Name));
                }
                
            default:
                // Only fields, properties and methods can be registered by PreSerialize, so other
                // member kinds are rejected here.
                throw new InvalidOperationException($"Unsupported member type: {memberInfo.MemberType.ToString()}");
        }
    }
}
