using System.Collections.Concurrent;
using System.Reflection;
using SteelSeries.GG.DeviceIO.Models;
using SteelSeries.GG.DeviceModuleInterface.Serialization.Exceptions;

namespace SteelSeries.GG.DeviceModuleInterface.Serialization.AttributeProcessing;

internal class InputAttributeProcessor<T> where T : DeviceSerializationContext
{
    public bool ProcessInputAttributes(object instance, ReadOnlySpan<DeviceChunk> chunks, T context)
    {
        // Reset on every call so a status failure from an earlier reply does not carry into this
        // one.
        _deferredStatusSuccess = true;

        // Fields go first, then properties, then methods, so handler methods see members already
        // filled from the same chunks.
        var allFieldSucceeded = ProcessFieldInputAttributes(instance, chunks);

        var allPropSucceeded = ProcessPropertyInputAttributes(instance, chunks);

        // Methods run last and stop at the first handler that reports failure, so later handlers
        // are not invoked for that reply.
        var allMethodSucceeded = ProcessMethodInputAttributes(instance, chunks, context);

        // Status failures are only folded in here, so every field and property is still filled
        // even when a status check has already failed.
        return allFieldSucceeded && allPropSucceeded && allMethodSucceeded && _deferredStatusSuccess;
    }

    private bool ProcessFieldInputAttributes(object instance, ReadOnlySpan<DeviceChunk> chunks)
    {
        var topLevelType = instance.GetType();

        var fieldInfos =
            topLevelType.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        foreach (var fieldInfo in fieldInfos)
        {
            // Attribute lookups are cached per member for the lifetime of this processor, so each
            // member is reflected only once.
            var (hasAttr, primitiveAttr, stringAttr, arrayAttr, recordAttr, _) =
                _memberInputAttributeCache.GetOrAdd(fieldInfo, fieldKey =>
                    GetInputAttributes(fieldKey));

            if (!hasAttr)
            {
                continue;
            }

            var metadata = new CallMetadata(topLevelType, fieldInfo.Name, fieldInfo.FieldType);

            object? deserializedValue = null;
            if (primitiveAttr is not null)
            {
                deserializedValue = DecodingMethods.GetPrimitiveFromChunks(chunks, primitiveAttr, metadata);

                // The status is checked before any null handling, and ValidateStatus treats a null
                // value as a failed status.
                if (primitiveAttr.IsStatusAttribute())
                {
                    _deferredStatusSuccess = _deferredStatusSuccess && ValidateStatus(deserializedValue, primitiveAttr, metadata);
                }
            }
            else if (stringAttr is not null)
            {
                deserializedValue = DecodingMethods.GetStringFromChunks(chunks, stringAttr, metadata);
            }
            else if (arrayAttr is not null)
            {
                deserializedValue = DecodingMethods.GetArrayFromChunks(chunks, arrayAttr, metadata);
            }
            else if (recordAttr is not null)
            {
                // Record members reuse the instance the member already holds and only allocate
                // when it is null.
                deserializedValue = DeserializeRecordIntoMemberInvoke(instance, BindingFlags.GetField, chunks,
                    recordAttr, metadata);
            }

            // if the reply holds no value for the field, it keeps its value, as the method paths skip
            if (deserializedValue is null)
            {
                continue;
            }

            // call our method via invoke member (which while slower than the alternatives, still avoids allocations)
            topLevelType.InvokeMember(fieldInfo.Name,
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.SetField,
                null, instance, [deserializedValue]);
        }

        return true;
    }

    private bool ProcessPropertyInputAttributes(object instance, ReadOnlySpan<DeviceChunk> chunks)
    {
        var topLevelType = instance.GetType();

        var propertyInfos =
            topLevelType.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
        foreach (var propertyInfo in propertyInfos)
        {
            var (hasAttr, primitiveAttr, stringAttr, arrayAttr, recordAttr, _) =
                _memberInputAttributeCache.GetOrAdd(propertyInfo, propKey =>
                    GetInputAttributes(propKey));

            if (!hasAttr)
            {
                continue;
            }

            var metadata = new CallMetadata(topLevelType, propertyInfo.Name, propertyInfo.PropertyType);

            object? deserializedValue = null;
            if (primitiveAttr is not null)
            {
                // The status is checked before any null handling, and ValidateStatus treats a null
                // value as a failed status.
                deserializedValue = DecodingMethods.GetPrimitiveFromChunks(chunks, primitiveAttr, metadata);

                if (primitiveAttr.IsStatusAttribute())
                {
                    _deferredStatusSuccess = _deferredStatusSuccess && ValidateStatus(deserializedValue, primitiveAttr, metadata);
                }
            }
            else if (stringAttr is not null)
            {
                deserializedValue = DecodingMethods.GetStringFromChunks(chunks, stringAttr, metadata);
            }
            else if (arrayAttr is not null)
            {
                deserializedValue = DecodingMethods.GetArrayFromChunks(chunks, arrayAttr, metadata);
            }
            else if (recordAttr is not null)
            {
                // Record properties go through the getter first, so an existing record instance is
                // filled in place.
                deserializedValue = DeserializeRecordIntoMemberInvoke(instance, BindingFlags.GetProperty, chunks,
                    recordAttr, metadata);
            }

            // if the reply holds no value for the property, it keeps its value, as the method paths skip
            if (deserializedValue is null)
            {
                continue;
            }

            // call our method via invoke member (which while slower than the alternatives, still avoids allocations)
            topLevelType.InvokeMember(propertyInfo.Name,
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.SetProperty, null,
                instance, [deserializedValue]);
        }

        return true;
    }

    private bool ProcessMethodInputAttributes(object instance, ReadOnlySpan<DeviceChunk> chunks, T context)
    {
        var methodInfos = instance.GetType()
            .GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

        // Each branch replaces this flag, but the early return below means it is only ever false
        // at the point of exit.
        var allSucceeded = true;
        foreach (var methodInfo in methodInfos)
        {
            var (hasAttr, primitiveAttr, stringAttr, arrayAttr, recordAttr, validatorAllAttr) =
                _memberInputAttributeCache.GetOrAdd(methodInfo, methodKey =>
                    GetInputAttributes(methodKey));

            if (!hasAttr)
            {
                continue;
            }

            // a single method should only be tagged with a single serialization tag
            // check if we are using the TaggedValidator attribute, since it is a special case
            if (validatorAllAttr is not null)
            {
                allSucceeded = ProcessInputMethodTaggedValidatorAttribute(instance, chunks, methodInfo,
                    validatorAllAttr, context);
            }
            // otherwise we check our object attributes by precedence
            else if (primitiveAttr is not null)
            {
                allSucceeded = ProcessInputMethodPrimitiveAttribute(instance, chunks, methodInfo, primitiveAttr,
                    context);
            }
            else if (stringAttr is not null)
            {
                allSucceeded = ProcessInputMethodStringAttribute(instance, chunks, methodInfo, stringAttr, context);
            }
            else if (arrayAttr is not null)
            {
                allSucceeded = ProcessInputMethodArrayAttribute(instance, chunks, methodInfo, arrayAttr, context);
            }
            else if (recordAttr is not null)
            {
                allSucceeded = ProcessInputMethodObjectAttribute(instance, chunks, methodInfo, recordAttr, context);
            }

            // if it failed, we return false from here
            if (!allSucceeded)
            {
                return false;
            }
        }

        return true;
    }

    private bool ProcessInputMethodTaggedValidatorAttribute(object instance, ReadOnlySpan<DeviceChunk> chunks,
        MethodInfo method, InputBytesValidatorAllTaggedAttribute attr, T context)
    {
        var topLevelType = instance.GetType();

        // The cached value for validator methods is only a marker that the signature was checked.
        // Its value of 3, for context, bytes and category, can never be mistaken for the
        // one-parameter case.
        _methodInputParameterCheckResults.GetOrAdd(method, methodKey =>
        {
            var expectedDelegateType =
                typeof(InputBytesValidatorAllTaggedDelegate<>).MakeGenericType(context.GetType());
            // A mismatch throws inside the factory, so nothing is cached and the check fails again
            // on every later call.
            if (!IsMethodCompatibleWithDelegate(instance, methodKey, expectedDelegateType))
            {
                throw new SerializationConfigurationException(
                    $"Type of method {methodKey.Name} does not match TaggedInputBytesValidatorDelegate",
                    new CallMetadataWithoutMemberType(topLevelType, methodKey.Name));
            }

            return ALL_PARAMS_PROVIDED;
        });

        // Get all matching chunks and call the method with the bytes from each
        var chunkBytes = DecodingMethods.GetBytesForTaggedValidator(context, chunks, attr);
        // The method runs once per matching chunk, and the first explicit false stops the
        // remaining chunks.
        foreach (var (bytes, category) in chunkBytes)
        {
            var result = topLevelType.InvokeMember(method.Name,
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod, null,
                instance, [context, bytes, category]);
            // Only a returned bool false counts as failure, so void handlers or handlers returning
            // anything else always succeed.
            if (result is bool successful && !successful)
            {
                return false;
            }
        }

        return true;
    }

    private bool ProcessInputMethodPrimitiveAttribute(object instance, ReadOnlySpan<DeviceChunk> chunks,
        MethodInfo method, ApiInputPrimitiveBaseAttribute attr, T context)
    {
        var topLevelType = instance.GetType();

        // check the method is the right type and get the numParams
        var numParams = _methodInputParameterCheckResults.GetOrAdd(method, methodKey =>
            CheckInputMethodPrimitiveParams(methodKey, topLevelType, context));

        // attempt to get the primitive
        var primitiveType = method.GetParameters()[0].ParameterType;
        var metadata = new CallMetadata(topLevelType, method.Name, primitiveType);

        var primitiveVal = DecodingMethods.GetPrimitiveFromChunks(chunks, attr, metadata);
        // if it is a status attribute, update the status
        if (attr.IsStatusAttribute())
        {
            // Status is validated even when the value is null, so a missing status still fails the
            // whole read.
            _deferredStatusSuccess = _deferredStatusSuccess && ValidateStatus(primitiveVal, attr, metadata);
        }

        // if the primitive is null, just skip
        if (primitiveVal is null)
        {
            return true;
        }

        object? result;
        // otherwise call the proper method with primitive and context if required
        if (numParams == ONLY_PRIMITIVE_PARAM)
        {
            result = topLevelType.InvokeMember(method.Name,
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod, null,
                instance, [primitiveVal]);
        }
        else
        {
            result = topLevelType.InvokeMember(method.Name,
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod, null,
                instance, [primitiveVal, context]);
        }

        // if our method responds with a bool, we want to respond if the method was unsuccessful
        if (result is bool successful && !successful)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Validates the given input serialization method's parameters against the attribute tag's expectations
    /// </summary>
    /// <param name="method"><see cref="MethodInfo"/> to inspect</param>
    /// <param name="topLevelType">The device's object <see cref="Type"/>, for CallMetadata</param>
    /// <param name="context"><see cref="DeviceSerializationContext"/> to compare parameter types</param>
    /// <remarks>
    /// <para>Ensures the method takes exactly one primitive, or one primitive and the context.</para>
    /// <para>Intended to be called once per method through the _methodInputParameterCheckResults dictionary cache.</para>
    /// </remarks>
    /// <returns>Returns the number of parameters, which should always be either one or two.</returns>
    /// <exception cref="SerializationConfigurationException">Thrown when validation fails</exception>
    private static int CheckInputMethodPrimitiveParams(MethodInfo method, Type topLevelType, T context)
    {
        var parameters = method.GetParameters();
        var numParams = parameters.Length;

        // Checked before indexing parameters[0] below, which would otherwise throw
        // IndexOutOfRangeException.
        if (numParams == 0)
        {
            throw new SerializationConfigurationException(
                $"Method {method.Name} has an InputPrimitive attribute but no parameters, when it must receive a primitive or a primitive and a context",
                new CallMetadataWithoutMemberType(topLevelType, method.Name));
        }

        var metadata = new CallMetadata(topLevelType, method.Name, method.GetParameters()[0].ParameterType);

        // IsPrimitive excludes enums, decimal and string, so those parameter types are rejected
        // here.
        if ((numParams != 1 && numParams != 2) || !parameters[0].ParameterType.IsPrimitive)
        {
            throw new SerializationConfigurationException(
                $"Method {method.Name} has an InputPrimitive attribute, and therefore must take a single primitive parameter or a primitive and a context",
                metadata);
        }

        // The second parameter must be exactly the runtime context type. A base class or interface
        // parameter type is rejected.
        if (numParams == 2 && parameters[1].ParameterType != context.GetType())
        {
            throw new SerializationConfigurationException(
                $"Method {method.Name} has an InputPrimitive attribute and two parameters, so the second parameter must be of the DeviceSerializationContext generic type",
                metadata);
        }

        return numParams;
    }

    private bool ProcessInputMethodStringAttribute(object instance, ReadOnlySpan<DeviceChunk> chunks,
        MethodInfo method,
        ApiInputStringBaseAttribute attr, T context)
    {
        var topLevelType = instance.GetType();

        // check the method is the right type, and get the numParams
        var numParams = _methodInputParameterCheckResults.GetOrAdd(method, methodKey =>
        {
            var parameters = methodKey.GetParameters();
            var numParams = parameters.Length;

            // The first parameter must be exactly string. Assignable types such as object are
            // rejected.
            if ((numParams != 1 && numParams != 2) || parameters[0].ParameterType != typeof(string))
            {
                throw new SerializationConfigurationException(
                    $"Method {methodKey.Name} has an InputString attribute, and therefore must take a single string parameter or a string and a context",
                    new CallMetadataWithoutMemberType(topLevelType, methodKey.Name));
            }

            var metadata = new CallMetadata(topLevelType, methodKey.Name, typeof(string));
            // The second parameter must be exactly the runtime context type, not a base of it.
            if (numParams == 2 && parameters[1].ParameterType != context.GetType())
            {
                throw new SerializationConfigurationException(
                    $"Method {methodKey.Name} has an InputString attribute and two parameters, so the second parameter must be of the DeviceSerializationContext generic type",
                    metadata);
            }

            return numParams;
        });

        // attempt to get the string
        var metadata = new CallMetadata(topLevelType, method.Name, typeof(string));
        var str = DecodingMethods.GetStringFromChunks(chunks, attr, metadata);

        // if the string is null, we skip the method
        if (str is null)
        {
            return true;
        }

        // otherwise call the proper method with string and context if required
        object? result;
        if (numParams == ONLY_PRIMITIVE_PARAM)
        {
            result = topLevelType.InvokeMember(method.Name,
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod, null,
                instance, [str]);
        }
        else
        {
            result = topLevelType.InvokeMember(method.Name,
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod, null,
                instance, [str, context]);
        }

        // if our method responds with a bool, we want to respond if the method was unsuccessful
        if (result is bool successful && !successful)
        {
            return false;
        }

        return true;
    }

    private bool ProcessInputMethodArrayAttribute(object instance, ReadOnlySpan<DeviceChunk> chunks, MethodInfo method,
        ApiInputArrayBaseAttribute attr, T context)
    {
        var topLevelType = instance.GetType();

        // check the method is the right type, and get the numParams
        var numParams = _methodInputParameterCheckResults.GetOrAdd(method, methodKey =>
        {
            var parameters = methodKey.GetParameters();
            var numParams = parameters.Length;

            // Any array type passes here. Element type compatibility is left to the decoder and
            // the invoke call.
            if ((numParams != 1 && numParams != 2) || !parameters[0].ParameterType.IsArray)
            {
                throw new SerializationConfigurationException(
                    $"Method {methodKey.Name} has an InputArray attribute, and therefore must take a single array parameter or an array and a context",
                    new CallMetadataWithoutMemberType(topLevelType, methodKey.Name));
            }

            var metadata = new CallMetadata(topLevelType, methodKey.Name, parameters[0].ParameterType);
            if (numParams == 2 && parameters[1].ParameterType != context.GetType())
            {
                throw new SerializationConfigurationException(
                    $"Method {methodKey.Name} has an InputArray attribute and two parameters, so the second parameter must be of the DeviceSerializationContext generic type",
                    metadata);
            }

            return numParams;
        });

        // attempt to get the array
        var metadata = new CallMetadata(topLevelType, method.Name, method.GetParameters()[0].ParameterType);
        var arr = DecodingMethods.GetArrayFromChunks(chunks, attr, metadata);

        // if the array is null, we skip the method
        if (arr is null)
        {
            return true;
        }

        // otherwise call the proper method with array and context if required
        object? result;
        if (numParams == ONLY_PRIMITIVE_PARAM)
        {
            result = topLevelType.InvokeMember(method.Name,
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod, null,
                instance, [arr]);
        }
        else
        {
            result = topLevelType.InvokeMember(method.Name,
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod, null,
                instance, [arr, context]);
        }

        // if our method responds with a bool, we want to respond if the method was unsuccessful
        if (result is bool successful && !successful)
        {
            return false;
        }

        return true;
    }

    private bool ProcessInputMethodObjectAttribute(object instance, ReadOnlySpan<DeviceChunk> chunks, MethodInfo method,
        ApiInputObjectBaseAttribute attr, T context)
    {
        var topLevelType = instance.GetType();

        // check the method is the right type, and get the numParams
        var numParams = _methodInputParameterCheckResults.GetOrAdd(method, methodKey =>
        {
            var parameters = methodKey.GetParameters();
            var numParams = parameters.Length;

            // The parameter type must implement ISerializableRecord, since it is later created
            // through Activator and filled as a record.
            if ((numParams != 1 && numParams != 2) ||
                !parameters[0].ParameterType.IsAssignableTo(typeof(ISerializableRecord)))
            {
                throw new SerializationConfigurationException(
                    $"Method {methodKey.Name} has an InputObject attribute, and therefore must take a single ISerializableRecord parameter or an ISerializableRecord and a context",
                    new CallMetadataWithoutMemberType(topLevelType, methodKey.Name));
            }

            var metadata = new CallMetadata(topLevelType, methodKey.Name, parameters[0].ParameterType);
            if (numParams == 2 && parameters[1].ParameterType != context.GetType())
            {
                throw new SerializationConfigurationException(
                    $"Method {methodKey.Name} has an InputObject attribute and two parameters, so the second parameter must be of the DeviceSerializationContext generic type",
                    metadata);
            }

            return numParams;
        });

        // attempt to get the object (which will be a record)
        var metadata = new CallMetadata(topLevelType, method.Name, method.GetParameters()[0].ParameterType);
        // Each handler call gets a freshly allocated record, so handlers never share or see stale
        // instances.
        var obj = DeserializeRecordIntoMemberAlwaysAllocate(chunks, attr, metadata);

        // if the object is null, we skip the method
        if (obj is null)
        {
            return true;
        }

        // otherwise call the proper method with object and context if required
        object? result;
        if (numParams == ONLY_PRIMITIVE_PARAM)
        {
            result = topLevelType.InvokeMember(method.Name,
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod, null,
                instance, [obj]);
        }
        else
        {
            result = topLevelType.InvokeMember(method.Name,
                BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.InvokeMethod, null,
                instance, [obj, context]);
        }

        // if our method responds with a bool, we want to respond if the method was unsuccessful
        if (result is bool successful && !successful)
        {
            return false;
        }

        return true;
    }

    private static bool IsMethodCompatibleWithDelegate(object instance, MethodInfo? methodInfo, Type? delegateType)
    {
        if (methodInfo is null || delegateType is null)
        {
            return false;
        }

        try
        {
            // With throwOnBindFailure set to false, a signature mismatch returns null instead of
            // throwing.
            var del = Delegate.CreateDelegate(delegateType, instance, methodInfo, false);
            return del is not null;
        }
        catch
        {
            return false;
        }
    }

    private static object DeserializeRecordIntoMemberInvoke(object instance, BindingFlags getterFlag,
        ReadOnlySpan<DeviceChunk> chunks, ApiInputObjectBaseAttribute attr, CallMetadata metadata)
    {
        // The getter flag selects field or property access, matching the member kind the caller is
        // filling.
        var memberInstance = instance.GetType().InvokeMember(metadata.MemberName,
            BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | getterFlag, null, instance,
            Array.Empty<object>());

        if (memberInstance is null)
        {
            // A parameterless constructor is required here. Types without one fail with an
            // exception instead of being skipped.
            memberInstance = Activator.CreateInstance(metadata.MemberType) ?? throw new InvalidOperationException(
                $"Unable to create new instance of type {metadata.MemberType} for member {metadata.MemberName}.  Ensure the type has a parameterless constructor");
        }

        DeserializeRecordIntoMemberHelper(memberInstance, chunks, attr, metadata);

        return memberInstance;
    }

    private static object DeserializeRecordIntoMemberAlwaysAllocate(ReadOnlySpan<DeviceChunk> chunks,
        ApiInputObjectBaseAttribute attr, CallMetadata metadata)
    {
        // always allocate a new instance
        var memberInstance = Activator.CreateInstance(metadata.MemberType);
        if (memberInstance is null)
        {
            throw new InvalidOperationException(
                $"Unable to create new instance of type {metadata.MemberType} for member {metadata.MemberName}.  Ensure the type has a parameterless constructor");
        }

        DeserializeRecordIntoMemberHelper(memberInstance, chunks, attr, metadata);
        return memberInstance;
    }

    // Helper method call to reduce code duplication
    private static void DeserializeRecordIntoMemberHelper(object memberInstance, ReadOnlySpan<DeviceChunk> chunks,
        ApiInputObjectBaseAttribute attr, CallMetadata metadata)
    {
        // The record length is derived from the member's type in metadata, so the metadata must
        // describe the record type and not the owner.
        var recordLength = SharedMethods.GetRecordLength(metadata);
        DecodingMethods.FetchChunksIntoRecord(memberInstance, chunks, attr, recordLength, metadata);
    }

    /// <summary>
    /// Gets the <see cref="MemberInfo"/>'s associated input serialization <see cref="Attribute"/>s.
    /// </summary>
    /// <returns>
    /// <para>A tuple of attributes where the first member indicates if any attributes were found</para>
    /// <para>The second through last members are the attributes found, null if they do not exist</para>
    /// <para>Can be tested with Index[0] is false or Item1 checks</para>
    /// </returns>
    private static ValueTuple<bool, ApiInputPrimitiveBaseAttribute?, ApiInputStringBaseAttribute?,
        ApiInputArrayBaseAttribute?, ApiInputObjectBaseAttribute?, InputBytesValidatorAllTaggedAttribute?>
        GetInputAttributes(MemberInfo memberInfo)
    {
        // we want to check if every attribute is null for this member, because if they are, we can skip everything
        // reflecting the member will be expensive, so only do that if needed
        var primitiveAttr = memberInfo.GetCustomAttribute<ApiInputPrimitiveBaseAttribute>();
        var stringAttr = memberInfo.GetCustomAttribute<ApiInputStringBaseAttribute>();
        var arrayAttr = memberInfo.GetCustomAttribute<ApiInputArrayBaseAttribute>();
        var recordAttr = memberInfo.GetCustomAttribute<ApiInputObjectBaseAttribute>();
        var validatorAllAttr = memberInfo.GetCustomAttribute<InputBytesValidatorAllTaggedAttribute>();

        // This flag lets callers skip untagged members without inspecting the five attribute
        // slots.
        var hasAttr = primitiveAttr != null || stringAttr != null || arrayAttr != null || recordAttr != null ||
                      validatorAllAttr != null;

        return new ValueTuple<bool, ApiInputPrimitiveBaseAttribute?, ApiInputStringBaseAttribute?,
            ApiInputArrayBaseAttribute?, ApiInputObjectBaseAttribute?, InputBytesValidatorAllTaggedAttribute?>(
            hasAttr, primitiveAttr, stringAttr, arrayAttr, recordAttr, validatorAllAttr);
    }

    /// <summary>
    /// Determines the validity of the status value via the <see cref="ApiInputStatusBaseAttribute"/>, and
    /// returns true if valid or false if not.
    /// </summary>
    /// <param name="statusValue">object to be validated</param>
    /// <param name="attr"><see cref="ApiInputPrimitiveBaseAttribute"/> with input validation information</param>
    /// <param name="metadata">The member's metadata, for error logging</param>
    /// <exception cref="SerializationConfigurationException">Thrown for attr that is not a StatusAttribute</exception>
    /// <returns>True if the status is valid, False if not, false if provided null statusValue</returns>
    private static bool ValidateStatus(object? statusValue, ApiInputPrimitiveBaseAttribute attr, ICallMetadata metadata)
    {
        // A null value, for example when no chunk held the status, always counts as an invalid
        // status.
        if (statusValue is null)
        {
            return false;
        }

        var castedAttr = attr as ApiInputStatusBaseAttribute;
        // Callers only pass attributes already tagged as status attributes, so this guards against
        // an attribute that says it is a status but is not derived from the status base.
        if (attr is not ApiInputStatusBaseAttribute)
        {
            throw new SerializationConfigurationException("Status attribute used for validation is somehow not a status attribute");
        }

        return castedAttr.Validate(statusValue, metadata);
    }

    /// <summary>
    /// A cached parameter count of 1 means the handler takes only the decoded value. This applies
    /// to strings, arrays and records as well as primitives.
    /// </summary>
    private const int ONLY_PRIMITIVE_PARAM = 1;
    /// <summary>
    /// This is only a marker for validator methods, which always take context, bytes and category.
    /// </summary>
    private const int ALL_PARAMS_PROVIDED = 3;

    /// <summary>
    /// The cache is keyed by MemberInfo and kept for the life of this processor, so attribute
    /// changes at runtime are not seen.
    /// </summary>
    private readonly ConcurrentDictionary<MemberInfo,
            (bool, ApiInputPrimitiveBaseAttribute?, ApiInputStringBaseAttribute?,
                ApiInputArrayBaseAttribute?, ApiInputObjectBaseAttribute?, InputBytesValidatorAllTaggedAttribute?)>
        _memberInputAttributeCache = new();

    /// <summary>
    /// Holds the checked parameter count for each handler method. Methods whose check failed are
    /// never stored.
    /// </summary>
    private readonly ConcurrentDictionary<MethodInfo, int> _methodInputParameterCheckResults = new();
    /// <summary>
    /// This is instance state shared by every call on this processor and reset at the start of each
    /// call.
    /// </summary>
    private bool _deferredStatusSuccess = true;
}
