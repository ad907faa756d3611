/*
 * Decodes device response chunks into member values: little-endian primitives, fixed-size strings,
 * arrays with an optional length prefix, and ISerializableRecord objects. Each *FromChunks entry
 * point scans the chunks in order and uses the first one for which the attribute's MatchesChunk
 * accepts the index and tag. It slices that chunk's buffer at the attribute's start index and
 * passes it to a span-based helper. When no chunk matches, it returns null or does nothing.
 * Unsupported target types raise configuration or not-implemented exceptions, and buffers that are
 * too short raise SerializationArgumentException.
 */
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Text;
using SteelSeries.GG.DeviceModuleInterface.Serialization.AttributeProcessing;
using SteelSeries.GG.DeviceModuleInterface.Serialization.Exceptions;
using SteelSeries.GG.DeviceIO.Models;

namespace SteelSeries.GG.DeviceModuleInterface.Serialization;

internal static class DecodingMethods
{
	/// <summary>
	/// Unlike the other readers, this one collects every matching chunk, not just the first. A
	/// chunk too short for the range is skipped rather than rejected. For example, with
	/// ByteStartIndex 4 and Length 6, a 10-byte chunk is included and a 9-byte chunk is left out.
	/// </summary>
	internal static List<(byte[] bytes, string tag)> GetBytesForTaggedValidator<TContext>(
		TContext context, ReadOnlySpan<DeviceChunk> chunks,
		InputBytesValidatorAllTaggedAttribute attr) where TContext : DeviceSerializationContext
	{
		List<(byte[] bytes, string tag)> available = new List<(byte[] bytes, string tag)>();

		for (int chunkNum = 0; chunkNum < chunks.Length; chunkNum++)
		{
			if (attr.MatchesChunk(chunkNum, chunks[chunkNum].Tag))
			{
				DeviceChunk chunk = chunks[chunkNum];
				Memory<byte> buffer = chunk.Buffer;

				if (buffer.Length >= (attr.ByteStartIndex + attr.Length))
				{
					// ToArray copies the bytes, so later changes to the chunk buffer do not affect
					// the returned entries.
					available.Add((buffer.Slice(attr.ByteStartIndex, attr.Length).ToArray(), chunk.Tag));
				}
			}
		}

		return available;
	}

	/// <summary>
	/// Only the first matching chunk is read. The bounds check is done here so the error can report
	/// the start index. For example, a uint at start index 6 in a 9-byte chunk needs 6 + 4 = 10
	/// bytes and throws.
	/// </summary>
	internal static object? GetPrimitiveFromChunks(ReadOnlySpan<DeviceChunk> chunks,
		ApiInputPrimitiveBaseAttribute attr, ICallMetadata metadata)
	{
		if (!(metadata.MemberType.IsPrimitive))
			throw new SerializationConfigurationException("GetPrimitiveFromChunks: target type must be a primitive",
				metadata);
		
		int sizeOfSupportedType = EncodingMethods.SizeOfSupportedPrimitive(metadata.MemberType);
		
		// A size of 0 from SizeOfSupportedPrimitive marks a primitive that cannot be decoded.
		if (sizeOfSupportedType == 0)
			throw new NotImplementedException(string.Format(
				"Primitive type {0} is not currently supported for auto-deserialization", metadata.MemberType.Name));
		
		for (int chunkNum = 0; chunkNum < chunks.Length; chunkNum++)
		{
			if (attr.MatchesChunk(chunkNum, chunks[chunkNum].Tag))
			{
				var buffer = chunks[chunkNum].Buffer.Span;

				if ((attr.StartByteIndex + sizeOfSupportedType) > buffer.Length)
					throw new SerializationArgumentException(
						string.Format(
							"Not enough buffer remains after start index {0} to deserialize type {1} of size {2} into member {3} of type {4}",
							attr.StartByteIndex, metadata.MemberType.Name, sizeOfSupportedType, metadata.MemberName,
							metadata.TopLevelType.FullName), metadata);

				return GetPrimitiveFromByteSpan(buffer.Slice(attr.StartByteIndex), metadata);
			}
		}

		return null;
	}

	/// <summary>
	/// Reads from the start of the span and ignores any bytes after the value's size. Multi-byte
	/// values are little-endian, so the bytes 0x34 0x12 read as a ushort give 0x1234, which is
	/// 4660.
	/// </summary>
	internal static object? GetPrimitiveFromByteSpan(ReadOnlySpan<byte> buffer, ICallMetadata metadata)
	{
		if (!(metadata.MemberType.IsPrimitive))
			throw new SerializationConfigurationException(
				"Primitive attribute applied to member {0} with non-primitive type {1}", metadata);

		int sizeOfSupportedType = EncodingMethods.SizeOfSupportedPrimitive(metadata.MemberType);

		if (sizeOfSupportedType == 0)
			throw new NotImplementedException(string.Format(
				"Type {0} is not currently supported for auto-deserialization", metadata.MemberType.Name));

		if (sizeOfSupportedType > buffer.Length)
			throw new SerializationArgumentException(
				string.Format(
					"Not enough buffer remains to deserialize type {0} of size {1} into member {2} of type {3}",
					metadata.MemberType.Name, sizeOfSupportedType, metadata.MemberName, metadata.TopLevelType.FullName),
				metadata);

		if (metadata.MemberType == typeof(byte))
		{
			return buffer[0];
		}
		else if (metadata.MemberType == typeof(sbyte))
		{
			return (sbyte)buffer[0];
		}
		else if (metadata.MemberType == typeof(bool))
		{
			// Any nonzero byte decodes as true, not only 1.
			return (buffer[0] != 0);
		}
		else if (metadata.MemberType == typeof(ushort))
		{
			return BinaryPrimitives.ReadUInt16LittleEndian(buffer);
		}
		else if (metadata.MemberType == typeof(uint))
		{
			return BinaryPrimitives.ReadUInt32LittleEndian(buffer);
		}
		else if (metadata.MemberType == typeof(short))
		{
			return BinaryPrimitives.ReadInt16LittleEndian(buffer);
		}
		else if (metadata.MemberType == typeof(int))
		{
			return BinaryPrimitives.ReadInt32LittleEndian(buffer);
		}
		else if (metadata.MemberType == typeof(float))
		{
			return BinaryPrimitives.ReadSingleLittleEndian(buffer);
		}

		// A primitive that has a nonzero size but no branch above comes back as null.
		return null;
	}

	/// <summary>
	/// The byte width is fixed by attr.ByteLength, and the whole width must fit after the start
	/// index in the first matching chunk.
	/// </summary>
	internal static string? GetStringFromChunks(ReadOnlySpan<DeviceChunk> chunks, ApiInputStringBaseAttribute attr,
		ICallMetadata metadata)
	{
		var byteSize = attr.ByteLength;

		for (int chunkNum = 0; chunkNum < chunks.Length; chunkNum++)
		{
			if (attr.MatchesChunk(chunkNum, chunks[chunkNum].Tag))
			{
				var buffer = chunks[chunkNum].Buffer.Span;

				if ((attr.StartByteIndex + byteSize) > buffer.Length)
					throw new SerializationArgumentException(
						string.Format(
							"Not enough buffer remains after start index {0} to deserialize string with byte size {1} into member {2} of type {3}",
							attr.StartByteIndex, byteSize, metadata.MemberName, metadata.TopLevelType.FullName));

				return GetStringFromBuffer(buffer.Slice(attr.StartByteIndex), attr.Encoding, byteSize, metadata);
			}
		}

		return null;
	}

	/// <summary>
	/// Decodes exactly numBytes bytes and then strips only trailing NUL characters, so padded
	/// fixed-width fields shrink. For example, "AB\0\0" with numBytes 4 gives "AB". NULs in the
	/// middle of the string are kept.
	/// </summary>
	internal static string GetStringFromBuffer(ReadOnlySpan<byte> buffer, SupportedStringEncodingType encodingType,
		int numBytes, ICallMetadata metadata)
	{
		if (numBytes <= 0)
			throw new SerializationArgumentException(
				string.Format("Invalid byte length ({0}) specified when reading string", numBytes), metadata);

		if (buffer.Length < numBytes)
			throw new SerializationArgumentException(
				string.Format("Not enough buffer provided to read string with byte length {0}. Remaining length: {1}",
					numBytes, buffer.Length),
				metadata);

		buffer = buffer.Slice(0, numBytes);

		string value;

		switch (encodingType)
		{
			case SupportedStringEncodingType.UTF8:
				value = Encoding.UTF8.GetString(buffer).TrimEnd('\0');
				break;

			case SupportedStringEncodingType.ASCII:
				value = Encoding.ASCII.GetString(buffer).TrimEnd('\0');
				break;

			default:
				throw new
					NotImplementedException(
						string.Format("GetStringFromChunk does not support encoding type {0}",
							encodingType.ToString()));
		}

		return value;
	}

	/// <summary>
	/// Slices the first matching chunk at StartByteIndex; any length prefix is read from that
	/// position.
	/// </summary>
	internal static object? GetArrayFromChunks(ReadOnlySpan<DeviceChunk> chunks, ApiInputArrayBaseAttribute attr,
		ICallMetadata metadata)
	{
		for (int chunkNum = 0; chunkNum < chunks.Length; chunkNum++)
		{
			if (attr.MatchesChunk(chunkNum, chunks[chunkNum].Tag))
			{
				return GetArrayFromByteSpanMaybeReadLength(
					chunks[chunkNum].Buffer.Span.Slice(start: attr.StartByteIndex), attr, metadata);
			}
		}

		return null;
	}

	/// <summary>
	/// With no prefix, exactly MaximumLength elements are read. Otherwise a 1-byte or 2-byte
	/// little-endian count comes first. When IsLengthInBytes is set, that count is converted to
	/// elements. For example, a prefix of 6 for a ushort[] gives 3 elements, while a prefix of 5
	/// throws because 5 is not a multiple of 2.
	/// </summary>
	internal static object? GetArrayFromByteSpanMaybeReadLength(ReadOnlySpan<byte> buffer, IArrayAttributeProperties attr,
		ICallMetadata metadata)
	{
		if (attr.PrependedLengthByteSize == 0)
			return GetArrayFromByteSpan(buffer, attr.MaximumLength, attr.MaximumLength, metadata);

		int prependedLength;

		if (attr.PrependedLengthByteSize == 1)
		{
			prependedLength = buffer[0];
		}
		else if (attr.PrependedLengthByteSize == 2)
		{
			prependedLength = BinaryPrimitives.ReadUInt16LittleEndian(buffer.Slice(0, 2));
		}
		else
		{
			throw new SerializationConfigurationException(
				$"Invalid value for number of bytes prepended to array as length: {attr.PrependedLengthByteSize}");
		}

		int numToRead = prependedLength;

		if (attr.IsLengthInBytes)
		{
			Type elementType = metadata.MemberType.GetElementType() ??
			                   throw new InvalidOperationException("Unable to determine array element type");

			var elementSize = EncodingMethods.SizeOfElementOfType(elementType, metadata);

			if ((prependedLength % elementSize) != 0)
				throw new SerializationArgumentException(
					$"Number of bytes specified to read ({prependedLength}) is not evenly divisible by element size of array ({elementSize})",
					metadata);

			numToRead = prependedLength / elementSize;
		}

		// The prefix bytes are skipped so that element decoding starts right after the count.
		return GetArrayFromByteSpan(buffer.Slice(attr.PrependedLengthByteSize), attr.MaximumLength, numToRead,
			metadata);
	}

	/// <summary>
	/// Byte arrays are copied straight from the first numToRead bytes. Other element types must be
	/// primitive or ISerializableRecord. For those, the span must hold maximumLength elements even
	/// when fewer are read. For example, maximumLength 8 with 2-byte elements needs 16 bytes.
	/// </summary>
	private static object? GetArrayFromByteSpan(ReadOnlySpan<byte> buffer, int maximumLength, int numToRead,
		ICallMetadata metadata)
	{
		Type elementType = metadata.MemberType.GetElementType() ??
		                   throw new InvalidOperationException("Unable to determine array element type");

		if (elementType == typeof(byte))
		{
			var byteSpan = buffer.Slice(0, numToRead);
			return byteSpan.ToArray();
		}

		bool primitive = elementType.IsPrimitive;
		bool record = elementType.IsAssignableTo(typeof(ISerializableRecord));

		// Carries the element type in place of the array type, so GetPrimitiveFromByteSpan checks
		// and dispatches on the element. The owner's type and member name stay for error messages.
		CallMetadata elementMetadata = new CallMetadata(metadata.TopLevelType, metadata.MemberName, elementType);

		if ((!primitive) && (!record))
			throw new SerializationConfigurationException(
				string.Format("Type {0} is not currently supported for array element decoding", elementType.Name),
				elementMetadata);

		var elementSize = EncodingMethods.SizeOfElementOfType(elementType, metadata);

		if ((elementSize * maximumLength) > buffer.Length)
			throw new SerializationArgumentException(
				string.Format("Not enough buffer remains (current length {0}) to decode {1} elements of type {2}",
					buffer.Length, maximumLength, elementType.Name),
				elementMetadata);

		var retArray = Array.CreateInstance(elementType, numToRead);

		for (int valueNum = 0; valueNum < numToRead; valueNum++)
		{
			if (primitive)
			{
				// Element i is sliced at i * elementSize to exactly elementSize bytes. For
				// example, the third int (i = 2) reads bytes 8 through 11.
				object? value = GetPrimitiveFromByteSpan(buffer.Slice(valueNum * elementSize, elementSize),
					elementMetadata);
				retArray.SetValue(value, valueNum);
			}
			else
			{
				// Records are built through a parameterless constructor. Each one gets the span
				// from its own offset to the end, with elementSize as the minimum length it needs.
				object elementValue = Activator.CreateInstance(elementType) ??
				                      throw new InvalidOperationException(string.Format(
					                      "Unable to create instance of record type {0}", elementType.Name));

				FetchByteSpanIntoRecord(elementValue, buffer.Slice(valueNum * elementSize), elementSize,
					elementMetadata);

				retArray.SetValue(elementValue, valueNum);
			}
		}

		return retArray;
	}

	/// <summary>
	/// Fills the caller's existing instance in place from the first matching chunk. If no chunk
	/// matches, the instance is left as it was.
	/// </summary>
	internal static void FetchChunksIntoRecord(object? currentMemberInstance, ReadOnlySpan<DeviceChunk> chunks,
		ApiInputObjectBaseAttribute attr, int requiredLength, CallMetadata metadata)
	{
		for (int chunkNum = 0; chunkNum < chunks.Length; chunkNum++)
		{
			if (attr.MatchesChunk(chunkNum, chunks[chunkNum].Tag))
			{
				FetchByteSpanIntoRecord(currentMemberInstance,
					chunks[chunkNum].Buffer.Span.Slice(start: attr.StartByteIndex), requiredLength, metadata);
				break;
			}
		}
	}

	/// <summary>
	/// Checks that the instance implements ISerializableRecord and that at least requiredLength
	/// bytes remain. It then passes the whole remaining span, which may be longer, to
	/// DeserializeFromBuffer.
	/// </summary>
	internal static void FetchByteSpanIntoRecord(object? currentMemberInstance, ReadOnlySpan<byte> buffer,
		int requiredLength,
		ICallMetadata metadata)
	{
		if (!(currentMemberInstance!.GetType().IsAssignableTo(typeof(ISerializableRecord))))
			throw new SerializationConfigurationException(
				string.Format("Member {0} does not implement ISerializableRecord", metadata.MemberName), metadata);

		if (buffer.Length < requiredLength)
			throw new SerializationArgumentException(
				string.Format(
					"Not enough remaining buffer to deserialize member {0} of type {1}.  Need {2}, have {3}.",
					metadata.MemberName, metadata.TopLevelType.FullName, requiredLength, buffer.Length), metadata);

		((ISerializableRecord)currentMemberInstance).DeserializeFromBuffer(buffer);
	}
}
