/*
 * Serializes member values into the byte buffers of device chunks, guided by output attributes
 * that pick the chunks, a start byte and layout options. Each *ToChunks entry point visits every
 * chunk the attribute matches and writes the value at StartByteIndex. Primitives are written
 * little-endian, strings through a UTF-8 or ASCII encoder, and records through their own
 * SerializeToBuffer. Arrays go through helpers that can first write a length prefix and, for
 * chunk-spanning arrays, an offset prefix, so one array can continue in the next matching chunk
 * where the previous one stopped. Element sizes come from SizeOfElementOfType, which caches one
 * size per type in a shared concurrent dictionary.
 */
using System;
using System.Buffers.Binary;
using System.Reflection;
using System.Text;
using SteelSeries.GG.DeviceIO.Models;
using SteelSeries.GG.DeviceModuleInterface.Serialization.Exceptions;

namespace SteelSeries.GG.DeviceModuleInterface.Serialization.AttributeProcessing;

internal static class EncodingMethods
{
    /// <summary>
    /// Cache of element byte sizes keyed by type, shared by all callers and filled lazily by
    /// SizeOfElementOfType. Primitives map to SizeOfSupportedPrimitive and records to their
    /// SerializableRecord ByteLength; a type whose lookup throws is not added, so it is looked up
    /// again on the next call.
    /// </summary>
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<Type, int> s_sizesOfSupportedTypes = new();

    /// <summary>
    /// Writes one primitive into every chunk the attribute matches, not only the first, at
    /// StartByteIndex of that chunk's buffer.
    /// </summary>
    internal static void WritePrimitiveToChunks(object? value, ApiOutputPrimitiveBaseAttribute attr, Span<DeviceChunk> chunks, ICallMetadata metadata)
    {
        // A null member writes nothing, leaving the matched chunks' bytes as they were.
        if (value == null)
        {
            return;
        }

        // Non-primitive values are rejected before any chunk is touched.
        if (value.GetType().IsPrimitive is false)
        {
            throw new SerializationConfigurationException($"OutputPrimitive attribute applied to a non-primitive value from member {metadata.MemberName}", metadata);
        }

        for (int i = 0; i < chunks.Length; ++i)
        {
            if (attr.MatchesChunk(i, chunks[i].Tag))
            {
                var chunkBuf = chunks[i].Buffer.Span;
                // A start index equal to the buffer length passes this check and yields an empty
                // slice, which WritePrimitiveToByteSpan then rejects for lack of room; only a
                // start beyond the end fails here.
                if (chunkBuf.Length < attr.StartByteIndex)
                {
                    throw new SerializationConfigurationException("Buffer in chunk does not contain enough bytes to start serializing this value, double check chunk indexes or tags in attribute definition", metadata);
                }

                WritePrimitiveToByteSpan(value, chunkBuf.Slice(attr.StartByteIndex), metadata);
            }
        }
    }

    /// <summary>
    /// Returns the byte width of the primitive types this serializer can write, and 0 for any other
    /// type (for example long or double), which WritePrimitiveToByteSpan treats as unsupported.
    /// </summary>
    internal static int SizeOfSupportedPrimitive(Type primitiveType)
    {
        return primitiveType switch
        {
            Type t when t == typeof(int) || t == typeof(uint) || t == typeof(float) => 4,
            Type t when t == typeof(short) || t == typeof(ushort) => 2,
            Type t when t == typeof(byte) || t == typeof(sbyte) || t == typeof(bool) => 1,
            _ => 0
        };
    }

    /// <summary>
    /// Writes the primitive at the start of the buffer and returns its byte count so callers can
    /// advance by it; bytes past that width are not touched. Multi-byte values are little-endian,
    /// so an int 0x01020304 becomes the bytes 04 03 02 01.
    /// </summary>
    internal static int WritePrimitiveToByteSpan(object primitive, Span<byte> buffer, ICallMetadata metadata)
    {
        var primitiveType = primitive.GetType();
        if (primitiveType.IsPrimitive is false)
        {
            throw new SerializationConfigurationException($"Primitive attribute applied to member {metadata.MemberName} with non-primitive type {primitiveType.Name}", metadata);
        }

        var sizeOfPrimitive = SizeOfSupportedPrimitive(primitiveType);
        if (sizeOfPrimitive == 0)
        {
            throw new SerializationConfigurationException($"Type {primitiveType.Name} is not currently supported for auto-serialization", metadata);
        }

        if (buffer.Length < sizeOfPrimitive)
        {
            throw new SerializationArgumentException($"Not enough buffer to fit member of type {primitiveType.Name} with size {sizeOfPrimitive}. Remaining size: {buffer.Length}", metadata);
        }

        // Single-byte types store the byte directly instead of going through BinaryPrimitives.
        if (primitiveType == typeof(byte))
        {
            buffer[0] = (byte) primitive;
        }
        else if (primitiveType == typeof(sbyte))
        {
            sbyte sbyteValue = (sbyte) primitive;
            // The unchecked cast keeps the two's-complement bit pattern, so -1 is stored as 0xFF
            // instead of overflowing.
            buffer[0] = unchecked((byte) sbyteValue);
        }
        else if (primitiveType == typeof(bool))
        {
            bool b = (bool) primitive;
            // Booleans take one byte, 1 for true and 0 for false.
            buffer[0] = (byte) (b ? 1 : 0);
        }
        else if (primitiveType == typeof(int))
        {
            // No need for unchecked ints due to use of endianness-aware serialization below
            BinaryPrimitives.WriteInt32LittleEndian(buffer, (int) primitive);
        }
        else if (primitiveType == typeof(uint))
        {
            BinaryPrimitives.WriteUInt32LittleEndian(buffer, (uint) primitive);
        }
        else if (primitiveType == typeof(ushort))
        {
            BinaryPrimitives.WriteUInt16LittleEndian(buffer, (ushort) primitive);
        }
        else if (primitiveType == typeof(short))
        {
            BinaryPrimitives.WriteInt16LittleEndian(buffer, (short) primitive);
        }
        else if (primitiveType == typeof(float))
        {
            // Floats are written as their IEEE 754 single-precision bits in little-endian order.
            BinaryPrimitives.WriteSingleLittleEndian(buffer, (float) primitive);
        }

        return sizeOfPrimitive;
    }

    /// <summary>
    /// Writes the string into every matched chunk at StartByteIndex, using the attribute's
    /// encoding, maximum byte length and terminator flag; a null member writes nothing.
    /// </summary>
    internal static void WriteStringToChunks(object? value, ApiOutputStringBaseAttribute attr, Span<DeviceChunk> chunks, ICallMetadata metadata)
    {
        if (value is null)
        {
            return;
        }

        if (value is not string str)
        {
            throw new SerializationConfigurationException($"OutputString attribute applied to a non-string value from member {metadata.MemberName}", metadata);
        }

        for (int i = 0; i < chunks.Length; ++i)
        {
            if (attr.MatchesChunk(i, chunks[i].Tag))
            {
                var chunkBuf = chunks[i].Buffer.Span;
                if (chunkBuf.Length < attr.StartByteIndex)
                {
                    throw new SerializationConfigurationException("Buffer in chunk does not contain enough bytes to start serializing this value, double check chunk indexes or tags in attribute definition", metadata);
                }

                WriteStringToByteSpan(str, chunkBuf.Slice(attr.StartByteIndex), attr.Encoding, attr.StringRequiresNullTermination, attr.ByteLength, metadata);
            }
        }
    }

    /// <summary>
    /// Encodes the string at the start of the buffer within stringMaxByteLength bytes, optionally
    /// followed by one zero byte. Bytes after the text and terminator inside the reserved length
    /// are left unchanged, not padded.
    /// </summary>
    internal static void WriteStringToByteSpan(string str, Span<byte> buffer, SupportedStringEncodingType encodingType, bool stringRequiresNullTermination, int stringMaxByteLength, ICallMetadata metadata)
    {
        if (stringMaxByteLength <= 0)
        {
            throw new SerializationConfigurationException($"Invalid byte length specified for serialization of string \"{str}\"", metadata);
        }

        // The whole reserved length must fit in the buffer, even when the string itself is
        // shorter.
        if (buffer.Length < stringMaxByteLength)
        {
            throw new SerializationArgumentException($"Not enough buffer to store string with max byte length {stringMaxByteLength}.  Remaining length {buffer.Length}", metadata);
        }

        // A new encoder is made per call; flush: true in both calls below leaves no
        // partial-character state behind, so counting first does not change what is written.
        var encoder = encodingType switch
        {
            SupportedStringEncodingType.UTF8 => Encoding.UTF8.GetEncoder(),
            SupportedStringEncodingType.ASCII => Encoding.ASCII.GetEncoder(),
            _ => throw new NotImplementedException($"Unsupported StringEncodingType {encodingType} provided to serialization")
        };

        // The terminator counts toward the limit: with a maximum of 4, a 3-byte string fits with
        // its terminator but a 4-byte one does not. In UTF-8 a character such as é takes 2 bytes,
        // so the byte count can exceed the character count.
        if (encoder.GetByteCount(str, true) + (stringRequiresNullTermination ? 1 : 0) > stringMaxByteLength)
        {
            throw new SerializationArgumentException($"Required length to encode string \"{str}\" {(stringRequiresNullTermination ? " with null terminator" : "")} exceeds max byte length allowed ({stringMaxByteLength}) for member {metadata.MemberName} of type {metadata.TopLevelType.FullName}", metadata);
        }

        int bytesWritten = encoder.GetBytes(str, buffer, flush: true);

        if (stringRequiresNullTermination)
        {
            // The length check above guarantees bytesWritten is below stringMaxByteLength, so the
            // terminator lands inside the reserved region.
            buffer[bytesWritten] = 0;
        }
    }

    /// <summary>
    /// Routes an array member to one of three writers: chunk-spanning attributes use the spanning
    /// helper for any element type, byte arrays use a block copy, and other element types are
    /// written element by element.
    /// </summary>
    internal static void WriteArrayToChunks(object? value, ApiOutputArrayBaseAttribute attr, Span<DeviceChunk> chunks, ICallMetadata metadata)
    {

        if (value is null)
        {
            return;
        }

        Type t = value.GetType();
        if (t.IsArray is false)
        {
            throw new SerializationConfigurationException($"OutputArray attribute can only be used on arrays, was used on member {metadata.MemberName} ({t.Name})", metadata);
        }

        Array arr = (Array) value;
        Type elementType = t.GetElementType() ?? throw new SerializationConfigurationException("OutputArray tag can only be used on arrays, element type could not be determined", metadata);

        // The spanning attribute is tested first, so byte arrays with that attribute also take the
        // spanning path and get offset prefixes.
        if (attr is OutputArrayChunkSpanTaggedAttribute spanningArrayAttr)
        {
            IterateArrayChunksForSpanningArrayGeneralizedHelper(arr, spanningArrayAttr, chunks, elementType, metadata);
        }
        else if (elementType == typeof(byte))
        {
            IterateArrayChunksForBytesHelper((byte[]) value, attr, chunks, metadata);
        }
        else
        {
            IterateArrayChunksGeneralizedTypeHelper(arr, attr, chunks, metadata);
        }
    }

    /// <summary>
    /// Writes the element count, or with IsLengthInBytes the count times elementSize, as a 1- or
    /// 2-byte prefix at the start of the buffer; a prefix size of 0 writes nothing. Callers advance
    /// the buffer past the prefix themselves. Example: 10 ushort elements with IsLengthInBytes give
    /// a written length of 20.
    /// </summary>
    private static void PrependLengthIfNeeded(int length, int elementSize, Span<byte> buffer, IArrayAttributeProperties attr, ICallMetadata metadata)
    {
        if (attr.PrependedLengthByteSize is 0)
        {
            return;
        }

        var writtenLength = length;
        if (attr.IsLengthInBytes)
        {
            writtenLength = length * elementSize;
        }

        if (attr.PrependedLengthByteSize is 1)
        {
            // A one-byte prefix cannot hold more than 255, so a longer length fails instead of
            // wrapping.
            if (writtenLength > 0xFF)
            {
                throw new SerializationArgumentException("OutputArrayChunkSpanTaggedAttribute attribute with PrependedLengthByteSize = 1 used for an array where the written length can be > 255", metadata);
            }

            buffer[0] = (byte) writtenLength;
        }
        else if (attr.PrependedLengthByteSize is 2)
        {
            // Two-byte prefixes are little-endian like the other multi-byte values.
            BinaryPrimitives.WriteUInt16LittleEndian(buffer[..2], (ushort) writtenLength);
        }
        else
        {
            throw new SerializationConfigurationException($"Invalid number of prepended length bytes: {attr.PrependedLengthByteSize}.  Value must be non-negative and less than 3", metadata);
        }
    }

    /// <summary>
    /// Writes where the current chunk's data starts within the whole array: the count of elements
    /// already written, or with IsOffsetInBytes that count times elementSize. Like the length
    /// prefix it is 1 or 2 bytes at the buffer start, and the caller advances past it.
    /// </summary>
    private static void PrependOffsetIfNeeded(int numWrittenSoFar, int elementSize, Span<byte> buffer, OutputArrayChunkSpanTaggedAttribute attr, ICallMetadata metadata)
    {
        if (attr.PrependedOffsetByteSize is 0)
        {
            return;
        }

        if (attr.PrependedOffsetByteSize is < 0 or > 2)
        {
            throw new SerializationConfigurationException($"Invalid number of prepended offset bytes: {attr.PrependedOffsetByteSize}.  Value must be non-negative and less than 3", metadata);
        }

        var writtenOffset = numWrittenSoFar;
        if (attr.IsOffsetInBytes)
        {
            writtenOffset = numWrittenSoFar * elementSize;
        }

        if (attr.PrependedOffsetByteSize is 1)
        {
            // The one-byte case also rejects any attribute whose MaximumLength exceeds 255, even
            // when the current offset is small, such as 0 for the first chunk.
            if (writtenOffset > 0xFF || attr.MaximumLength > 0xFF)
            {
                throw new SerializationArgumentException("OutputArrayChunkSpanTaggedAttribute attribute with PrependedOffsetByteSize = 1 used for an array where the written offset can be > 255", metadata);
            }

            buffer[0] = (byte) writtenOffset;
        }
        else if (attr.PrependedOffsetByteSize is 2)
        {
            BinaryPrimitives.WriteUInt16LittleEndian(buffer[..2], (ushort) writtenOffset);
        }
    }

    /// <summary>
    /// Byte-array path: for each matched chunk, writes the optional length prefix (array length,
    /// one byte per element) and then copies the whole array after it.
    /// </summary>
    private static void IterateArrayChunksForBytesHelper(byte[] value, ApiOutputArrayBaseAttribute attr, Span<DeviceChunk> chunks, ICallMetadata metadata)
    {
        for (int i = 0; i < chunks.Length; ++i)
        {
            if (attr.MatchesChunk(i, chunks[i].Tag))
            {
                var chunkBuf = chunks[i].Buffer.Span;
                if (chunkBuf.Length < attr.StartByteIndex)
                {
                    throw new SerializationConfigurationException("Buffer in chunk does not contain enough bytes to start serializing this value, double check chunk indexes or tags in attribute definition", metadata);
                }

                chunkBuf = chunkBuf[attr.StartByteIndex..];
                PrependLengthIfNeeded(value.Length, 1, chunkBuf, attr, metadata);
                if (attr.PrependedLengthByteSize > 0)
                {
                    chunkBuf = chunkBuf[attr.PrependedLengthByteSize..];
                }

                // MaximumLength is passed as the copy count too, so the space after the prefix
                // must hold MaximumLength bytes even when the array is shorter, and an array
                // longer than MaximumLength is rejected.
                CopyByteArrayToByteSpan(value, chunkBuf, attr.MaximumLength, attr.MaximumLength, metadata);
            }
        }
    }

    /// <summary>
    /// Non-byte, non-spanning arrays: every matched chunk receives the full array after the
    /// optional length prefix, each element at a fixed stride of its element size.
    /// </summary>
    private static void IterateArrayChunksGeneralizedTypeHelper(Array value, ApiOutputArrayBaseAttribute attr, Span<DeviceChunk> chunks, ICallMetadata metadata)
    {
        Type arrayElementType = value.GetType().GetElementType() ?? throw new SerializationArgumentException("Object passed to array serialization must be an array type", metadata);
        int sizeOfElement = SizeOfElementOfType(arrayElementType, metadata);

        for (int i = 0; i < chunks.Length; ++i)
        {
            if (attr.MatchesChunk(i, chunks[i].Tag))
            {
                if (chunks[i].Buffer.Length < attr.StartByteIndex)
                {
                    throw new SerializationConfigurationException("Buffer in chunk does not contain enough bytes to start serializing this value, double check chunk indexes or tags in attribute definition", metadata);
                }

                var chunkBuf = chunks[i].Buffer.Span.Slice(attr.StartByteIndex);
                PrependLengthIfNeeded(value.Length, sizeOfElement, chunkBuf, attr, metadata);
                if (attr.PrependedLengthByteSize > 0)
                {
                    chunkBuf = chunkBuf[attr.PrependedLengthByteSize..];
                }

                // Starting at element 0 and copying all elements gives each matched chunk an
                // identical copy.
                WriteArrayToByteSpanAlreadyPrependedHelper(value, chunkBuf, attr.MaximumLength, 0, value.Length, metadata);
            }
        }
    }

    /// <summary>
    /// Splits one array across the matched chunks in order, each chunk taking as many whole
    /// elements as fit after its prefixes, rounded down to a multiple of Alignment bytes.
    /// numWrittenSoFar carries the position across chunks and becomes the next chunk's offset
    /// prefix.
    /// </summary>
    private static void IterateArrayChunksForSpanningArrayGeneralizedHelper(Array value, OutputArrayChunkSpanTaggedAttribute attr, Span<DeviceChunk> chunks, Type elementType, ICallMetadata metadata)
    {
        // Alignment is a divisor below, so zero or negative values are refused first.
        if (attr.Alignment <= 0)
        {
            throw new SerializationConfigurationException($"Invalid alignment value: {attr.Alignment}", metadata);
        }

        int sizeOfElement = SizeOfElementOfType(elementType, metadata);
        int numWrittenSoFar = 0;

        for (int i = 0; i < chunks.Length; ++i)
        {
            if (attr.MatchesChunk(i, chunks[i].Tag))
            {
                if (chunks[i].Buffer.Length < attr.StartByteIndex)
                {
                    throw new SerializationConfigurationException("Buffer in chunk does not contain enough bytes to start serializing this value, double check chunk indexes or tags in attribute definition", metadata);
                }

                var chunkBuf = chunks[i].Buffer.Span[attr.StartByteIndex..];
                // Example: 62 bytes remain after StartByteIndex, with 1 length byte, 1 offset
                // byte, Alignment 4 and 2-byte elements: (62-2)/4*4 = 60 bytes, /2 = 30 elements.
                // With 50 elements left this chunk takes 30 and the next matched chunk gets offset
                // 30. Once all elements are written, further matched chunks get a count of 0 but
                // still receive their prefixes.
                var numToCopy = Math.Min((chunkBuf.Length - attr.PrependedLengthByteSize - attr.PrependedOffsetByteSize) / attr.Alignment * attr.Alignment / sizeOfElement, value.Length - numWrittenSoFar);
                numWrittenSoFar += PrependAndWriteChunkSpanHelper(value, attr, chunkBuf, numWrittenSoFar, numToCopy, sizeOfElement, metadata);
            }
        }

        // Running out of matched chunks before the array is used up throws, and chunks already
        // filled keep the bytes written to them.
        if (numWrittenSoFar != value.Length)
        {
            throw new SerializationArgumentException($"Chunk-spanning array was length {value.Length} but only {numWrittenSoFar} elements were written", metadata);
        }
    }

    /// <summary>
    /// Writes the offset and length prefixes in the order IsOffsetBeforeLength selects, advancing
    /// past each one present, then numToCopy elements starting at array index numWrittenSoFar.
    /// Returns the elements written, which the caller adds to its running position.
    /// </summary>
    private static int PrependAndWriteChunkSpanHelper(Array value, OutputArrayChunkSpanTaggedAttribute attr, Span<byte> targetBuf, int numWrittenSoFar, int numToCopy, int elementSize, ICallMetadata metadata)
    {
        if (attr.IsOffsetBeforeLength)
        {
            PrependOffsetIfNeeded(numWrittenSoFar, elementSize, targetBuf, attr, metadata);
            if (attr.PrependedOffsetByteSize > 0)
            {
                targetBuf = targetBuf[attr.PrependedOffsetByteSize..];
            }

            PrependLengthIfNeeded(numToCopy, elementSize, targetBuf, attr, metadata);
            if (attr.PrependedLengthByteSize > 0)
            {
                targetBuf = targetBuf[attr.PrependedLengthByteSize..];
            }
        }
        else
        {
            PrependLengthIfNeeded(numToCopy, elementSize, targetBuf, attr, metadata);
            if (attr.PrependedLengthByteSize > 0)
            {
                targetBuf = targetBuf[attr.PrependedLengthByteSize..];
            }

            PrependOffsetIfNeeded(numWrittenSoFar, elementSize, targetBuf, attr, metadata);
            if (attr.PrependedOffsetByteSize > 0)
            {
                targetBuf = targetBuf[attr.PrependedOffsetByteSize..];
            }
        }

        // MaximumLength limits this chunk's element count, not the array total.
        return WriteArrayToByteSpanAlreadyPrependedHelper(value, targetBuf, attr.MaximumLength, numWrittenSoFar, numToCopy, metadata);
    }

    /// <summary>
    /// Writes an array into a single buffer: the optional length prefix for the full array at the
    /// start, then all elements after skipping numLengthBytes, which the caller supplies and which
    /// is used as given. Returns the number of elements written, or 0 for a null value.
    /// </summary>
    public static int WriteArrayToByteSpan(object? value, IArrayAttributeProperties attr, Span<byte> buffer, int maximumLength, int numLengthBytes, ICallMetadata metadata)
    {
        if (value is null)
        {
            return 0;
        }

        Type t = value.GetType();
        if (t.IsArray is false)
        {
            throw new SerializationConfigurationException($"Array attribute can only be used on arrays, was used on member {metadata.MemberName} ({t.Name})", metadata);
        }

        Array arr = (Array) value;
        Type arrayElementType = t.GetElementType() ?? throw new SerializationArgumentException("Object passed to array serialization must be an array type", metadata);
        int sizeOfElement = SizeOfElementOfType(arrayElementType, metadata);
        PrependLengthIfNeeded(arr.Length, sizeOfElement, buffer, attr, metadata);
        // -1 asks the helper to copy the whole array.
        return WriteArrayToByteSpanAlreadyPrependedHelper(arr, buffer[numLengthBytes..], maximumLength, 0, -1, metadata);
    }

    /// <summary>
    /// Copies numToCopy elements from startArrayIndex into a buffer already positioned past any
    /// prefixes and returns that count; -1 means the whole array.
    /// </summary>
    internal static int WriteArrayToByteSpanAlreadyPrependedHelper(Array value, Span<byte> buffer, int maximumLength, int startArrayIndex, int numToCopy, ICallMetadata metadata)
    {
        if (value is null)
        {
            return 0;
        }

        if (numToCopy == -1)
        {
            numToCopy = value.Length;
        }

        if (numToCopy > maximumLength)
        {
            throw new SerializationArgumentException($"Array {metadata.MemberName} with {value.Length} elements to copy exceeds MaximumLength {maximumLength}", metadata);
        }

        Type arrayElementType = value.GetType().GetElementType() ?? throw new SerializationArgumentException("Object passed to array serialization must be an array type", metadata);
        // Byte arrays are copied as one block; other element types are written one element at a
        // time.
        if (arrayElementType == typeof(byte))
        {
            CopyByteArrayToByteSpan(((byte[]) value).AsSpan().Slice(startArrayIndex, numToCopy), buffer, maximumLength, numToCopy, metadata);
        }
        else
        {
            CopyArbitraryArrayToByteSpan(value, buffer, arrayElementType, startArrayIndex, numToCopy, metadata);
        }

        return numToCopy;
    }

    /// <summary>
    /// Checks the source slice against maximumLength and numToCopy against the destination, then
    /// copies the bytes to the start of buffer.
    /// </summary>
    private static void CopyByteArrayToByteSpan(Span<byte> inputBuffer, Span<byte> buffer, int maximumLength, int numToCopy, ICallMetadata metadata)
    {
        if (inputBuffer.Length > maximumLength)
        {
            throw new SerializationArgumentException($"Byte array exceeds allowed length {maximumLength}", metadata);
        }

        if (numToCopy > buffer.Length)
        {
            throw new SerializationArgumentException($"Copying {numToCopy} bytes of byte array would overflow output buffer of length {buffer.Length}", metadata);
        }

        inputBuffer.CopyTo(buffer);
    }

    /// <summary>
    /// Writes elements startArrayIndex through startArrayIndex+numToCopy-1 at offset i*elementSize
    /// in the buffer, passing each writer a slice exactly one element wide. Primitives use
    /// WritePrimitiveToByteSpan and records use their own serializer.
    /// </summary>
    private static void CopyArbitraryArrayToByteSpan(Array value, Span<byte> buffer, Type arrayElementType, int startArrayIndex, int numToCopy, ICallMetadata metadata)
    {
        int sizeOfElement = SizeOfElementOfType(arrayElementType, metadata);
        // The whole run is size-checked up front, so no element is written when the buffer is too
        // short.
        if (sizeOfElement * numToCopy > buffer.Length)
        {
            throw new SerializationArgumentException($"Not enough buffer to serialize array of {numToCopy}x{arrayElementType.Name}.  Remaining length: {buffer.Length}", metadata);
        }

        bool isPrimitive = arrayElementType.IsPrimitive;
        bool isRecord = arrayElementType.IsAssignableTo(typeof(ISerializableRecord));
        if (isPrimitive is false && isRecord is false)
        {
            throw new SerializationConfigurationException($"Array attributes cannot be applied to arrays with element type {arrayElementType.Name}", metadata);
        }

        for (int i = 0; i < numToCopy; ++i)
        {
            object? arrElement = value.GetValue(i + startArrayIndex);
            // A null element is skipped, leaving its slot's bytes unchanged while later elements
            // keep their fixed positions.
            if (arrElement is not null)
            {
                if (isPrimitive)
                {
                    WritePrimitiveToByteSpan(arrElement, buffer.Slice(sizeOfElement * i, sizeOfElement), metadata);
                }
                else
                {
                    WriteRecordToByteSpan(arrElement, buffer.Slice(sizeOfElement * i, sizeOfElement), metadata);
                }
            }
        }
    }

    /// <summary>
    /// Serializes a record into every matched chunk, giving it a slice of exactly
    /// requiredBufferLength bytes at StartByteIndex; the caller supplies that length.
    /// </summary>
    internal static void WriteRecordToChunks(object? value, ApiOutputObjectBaseAttribute attr, int requiredBufferLength, Span<DeviceChunk> chunks, ICallMetadata metadata)
    {
        if (value is null)
        {
            return;
        }

        for (int i = 0; i < chunks.Length; ++i)
        {
            if (attr.MatchesChunk(i, chunks[i].Tag))
            {
                var chunkBuf = chunks[i].Buffer.Span;
                if (chunkBuf.Length < attr.StartByteIndex)
                {
                    throw new SerializationConfigurationException("Buffer in chunk does not contain enough bytes to start serializing this value, double check chunk indexes or tags in attribute definition", metadata);
                }

                // Example: StartByteIndex 60 and requiredBufferLength 8 need bytes up to index 68,
                // so a 64-byte chunk fails here before anything is written to it.
                if (attr.StartByteIndex + requiredBufferLength > chunkBuf.Length)
                {
                    throw new SerializationArgumentException($"Member {metadata.MemberName} requires {requiredBufferLength} bytes to serialize, overflowing buffer of length {chunkBuf.Length} to index {attr.StartByteIndex + requiredBufferLength}", metadata);
                }

                WriteRecordToByteSpan(value, chunkBuf.Slice(attr.StartByteIndex, requiredBufferLength), metadata);
            }
        }
    }

    /// <summary>
    /// Hands the buffer to the record's own SerializeToBuffer after rejecting any value that does
    /// not implement ISerializableRecord.
    /// </summary>
    internal static void WriteRecordToByteSpan(object value, Span<byte> buffer, ICallMetadataWithoutMemberType metadata)
    {
        if (value.GetType().IsAssignableTo(typeof(ISerializableRecord)) is false)
        {
            throw new SerializationArgumentException($"Member {metadata.MemberName} does not implement ISerializableRecord", metadata);
        }

        ((ISerializableRecord) value).SerializeToBuffer(buffer);
    }

    /// <summary>
    /// Returns the serialized width of one element: the primitive width, or the ByteLength from a
    /// record type's SerializableRecord attribute. Array types must be passed as their element
    /// type.
    /// </summary>
    internal static int SizeOfElementOfType(Type t, ICallMetadataWithoutMemberType metadata)
    {
        if (t == null)
        {
            throw new SerializationArgumentException("SizeOfElementOfType cannot be called on a null type", metadata);
        }

        // Should not have called SizeOfElementOfType on array
        if (t.IsArray)
        {
            throw new SerializationArgumentException("SizeOfElementOfType should not be used for an array, only the element type", metadata);
        }

        // Sizes are computed once per type and reused; under contention the factory may run more
        // than once for a new type, and each run yields the same result.
        return s_sizesOfSupportedTypes.GetOrAdd(t, tKey =>
        {
            if (tKey.IsPrimitive)
            {
                return SizeOfSupportedPrimitive(tKey);
            }
            else if (tKey.IsAssignableTo(typeof(ISerializableRecord)))
            {
                return SizeOfISerializableRecordType(tKey, metadata);
            }

            // Types that are neither primitive nor records, such as string, throw here and are not
            // cached.
            throw new SerializationConfigurationException($"Type {tKey.Name} not supported as element type", metadata);
        });
    }

    /// <summary>
    /// Record size comes only from the attribute's ByteLength; the type's fields are not inspected.
    /// </summary>
    private static int SizeOfISerializableRecordType(Type t, ICallMetadataWithoutMemberType metadata)
    {
        // Validation that the class was flagged with SerializableRecord attribute
        var attr = t.GetCustomAttribute<SerializableRecordAttribute>() ?? throw new SerializationArgumentException($"SizeOfISerializableRecordType called on type {t.Name} without SerializableRecord attribute", metadata);
        return attr.ByteLength;
    }
}
