/*
 * Declares the attributes that place a method's, field's or property's data at a start byte within
 * serialized chunks. They come in input, output and record forms for arrays, objects, primitives,
 * strings and status values. The chunk-bound attributes answer MatchesChunk(chunkIndex, chunkTag)
 * to say whether they apply to a chunk. Untagged input forms need one exact ChunkIndex, untagged
 * output forms accept an inclusive range of indices, and tagged forms ignore the index and need an
 * ordinal match on RequiredTag. Every tagged constructor throws on a null or empty tag. The record
 * forms ObjectAttribute and PrimitiveAttribute only carry a start byte and do no chunk matching.
 */
using System;
using SteelSeries.GG.DeviceModuleInterface.Serialization.Exceptions;


namespace SteelSeries.GG.DeviceModuleInterface.Serialization;



[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
public class InputArrayAttribute : ApiInputArrayBaseAttribute
{
	/// <summary>
	/// Index of the only chunk this attribute matches. Left unset it is 0, so only the first chunk
	/// matches, whatever its tag.
	/// </summary>
	public int ChunkIndex { get; init; }

	public InputArrayAttribute(int startByteIndex)
	{
		StartByteIndex = startByteIndex;
	}

	public override bool MatchesChunk(int chunkIndex, string chunkTag) => ChunkIndex == chunkIndex;
}




[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
public class InputArrayTaggedAttribute : ApiInputArrayBaseAttribute
{
	public string RequiredTag { get; }

	/// <summary>
	/// Throws SerializationConfigurationException for a null or empty tag. Attribute instances are
	/// built when reflection reads them, so the failure appears at that read, not at compile time.
	/// </summary>
	public InputArrayTaggedAttribute(int startByteIndex, string requiredTag)
	{
		StartByteIndex = startByteIndex;
		RequiredTag = requiredTag;
		if (string.IsNullOrEmpty(requiredTag))
			throw new SerializationConfigurationException("Tagged APIs require a non-empty string to be supplied for the tag");
	}

	/// <summary>
	/// Ordinal, case-sensitive comparison: a RequiredTag of "Main" does not match a chunk tag of
	/// "main", and a chunk with a null tag never matches.
	/// </summary>
	public override bool MatchesChunk(int chunkIndex, string chunkTag) => string.Equals(RequiredTag, chunkTag, StringComparison.Ordinal);
}




/// <summary>
/// Carries a byte range, Length bytes from ByteStartIndex, for tagged chunks. It is the only
/// attribute here limited to methods, and it is not an ApiSerializationBaseAttribute.
/// </summary>
[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
public class InputBytesValidatorAllTaggedAttribute : Attribute, IAttributeChunkMatcher
{
	public int ByteStartIndex { get; init; }
	public int Length { get; init; }

	public InputBytesValidatorAllTaggedAttribute(int byteStartIndex, int length)
	{
		ByteStartIndex = byteStartIndex;
		Length = length;
	}

	/// <summary>
	/// Matches every chunk that has a non-empty tag, whatever its index. Chunks with a null or
	/// empty tag never match.
	/// </summary>
	public bool MatchesChunk(int chunkIndex, string chunkTag) => !string.IsNullOrEmpty(chunkTag);
}




[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
public class InputObjectAttribute : ApiInputObjectBaseAttribute
{
	/// <summary>
	/// Exact chunk index to match, 0 unless set in the usage. The chunk tag plays no part.
	/// </summary>
	public int ChunkIndex { get; init; }

	public InputObjectAttribute(int startByteIndex)
	{
		StartByteIndex = startByteIndex;
	}

	public override bool MatchesChunk(int chunkIndex, string chunkTag) => ChunkIndex == chunkIndex;
}




[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
public class InputObjectTaggedAttribute : ApiInputObjectBaseAttribute
{
	public string RequiredTag { get; }

	public InputObjectTaggedAttribute(int startByteIndex, string requiredTag)
	{
		StartByteIndex = startByteIndex;
		RequiredTag = requiredTag;
		if (string.IsNullOrEmpty(requiredTag))
			throw new SerializationConfigurationException("Tagged APIs require a non-empty string to be supplied for the tag");
	}

	public override bool MatchesChunk(int chunkIndex, string chunkTag) => string.Equals(RequiredTag, chunkTag, StringComparison.Ordinal);
}




[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
public class InputPrimitiveAttribute : ApiInputPrimitiveBaseAttribute
{
	public int ChunkIndex { get; init; }

	public InputPrimitiveAttribute(int startByteIndex)
	{
		StartByteIndex = startByteIndex;
	}

	public override bool MatchesChunk(int chunkIndex, string chunkTag) => ChunkIndex == chunkIndex;
}




[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
public class InputPrimitiveTaggedAttribute : ApiInputPrimitiveBaseAttribute
{
	public string RequiredTag { get; }

	public InputPrimitiveTaggedAttribute(int startByteIndex, string requiredTag)
	{
		StartByteIndex = startByteIndex;
		RequiredTag = requiredTag;
		if (string.IsNullOrEmpty(requiredTag))
			throw new SerializationConfigurationException("Tagged APIs require a non-empty string to be supplied for the tag");
	}

	public override bool MatchesChunk(int chunkIndex, string chunkTag) => string.Equals(RequiredTag, chunkTag, StringComparison.Ordinal);
}




/// <summary>
/// Status form of primitive input. The generic base supplies T, which must be a primitive type, and
/// the SuccessValues and ExceptionValues used by Validate. This class adds index-based matching.
/// </summary>
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
public class InputStatusAttribute<T> : ApiInputStatusGenericAttribute<T> where T : unmanaged
{
	public int ChunkIndex { get; init; }

	public InputStatusAttribute(int startByteIndex)
	{
		StartByteIndex = startByteIndex;
	}

	public override bool MatchesChunk(int chunkIndex, string chunkTag) => ChunkIndex == chunkIndex;
}




/// <summary>
/// Tagged status input: it has the same T and value rules as InputStatusAttribute, but is matched
/// by tag instead of by index.
/// </summary>
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
public class InputStatusTaggedAttribute<T> : ApiInputStatusGenericAttribute<T> where T : unmanaged
{
	public string RequiredTag { get; }

	public InputStatusTaggedAttribute(int startByteIndex, string requiredTag)
	{
		StartByteIndex = startByteIndex;
		RequiredTag = requiredTag;
		if (string.IsNullOrEmpty(requiredTag))
			throw new SerializationConfigurationException("Tagged APIs require a non-empty string to be supplied for the tag");
	}

	public override bool MatchesChunk(int chunkIndex, string chunkTag) => string.Equals(RequiredTag, chunkTag, StringComparison.Ordinal);
}




/// <summary>
/// String input for one chunk index. The Encoding and ByteLength it needs come from
/// ApiInputStringBaseAttribute and must be set in each usage.
/// </summary>
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
public class InputStringAttribute : ApiInputStringBaseAttribute
{
	public int ChunkIndex { get; init; }

	public InputStringAttribute(int startByteIndex)
	{
		StartByteIndex = startByteIndex;
	}

	public override bool MatchesChunk(int chunkIndex, string chunkTag) => ChunkIndex == chunkIndex;
}




[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
public class InputStringTaggedAttribute : ApiInputStringBaseAttribute
{
	public string RequiredTag { get; }

	public InputStringTaggedAttribute(int startByteIndex, string requiredTag)
	{
		StartByteIndex = startByteIndex;
		RequiredTag = requiredTag;
		if (string.IsNullOrEmpty(requiredTag))
			throw new SerializationConfigurationException("Tagged APIs require a non-empty string to be supplied for the tag");
	}

	public override bool MatchesChunk(int chunkIndex, string chunkTag) => string.Equals(RequiredTag, chunkTag, StringComparison.Ordinal);
}




/// <summary>
/// Record-member attribute for a nested object at StartByteIndex. Unlike the API attributes it has
/// no chunk matching and cannot be placed on methods.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
public class ObjectAttribute : RecordSerializationBaseAttribute
{
	public ObjectAttribute(int startByteIndex)
	{
		StartByteIndex = startByteIndex;
	}
}




/// <summary>
/// Output array that applies to a span of chunks, from StartChunkIndex through EndChunkIndex
/// inclusive.
/// </summary>
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
public class OutputArrayAttribute : ApiOutputArrayBaseAttribute
{
	public int StartChunkIndex { get; set; } = 0;
	public int EndChunkIndex { get; set; } = -1;        // -1 implies to end of SerializationContext instances

	public OutputArrayAttribute(int startByteIndex)
	{
		StartByteIndex = startByteIndex;
	}

	/// <summary>
	/// With StartChunkIndex 1 and EndChunkIndex 3, chunks 1, 2 and 3 match but 0 and 4 do not. With
	/// the default EndChunkIndex of -1, every index from StartChunkIndex upward matches. An
	/// EndChunkIndex below StartChunkIndex, other than -1, matches nothing. The tag is ignored.
	/// </summary>
	public override bool MatchesChunk(int chunkIndex, string chunkTag) => (chunkIndex >= StartChunkIndex) && ((EndChunkIndex == -1) || ((chunkIndex >= 0) && (chunkIndex <= EndChunkIndex)));
}




[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
public class OutputArrayTaggedAttribute : ApiOutputArrayBaseAttribute
{
	public string RequiredTag { get; }

	/// <summary>
	/// Unlike the tagged input attributes, a null or empty tag here throws ArgumentException rather
	/// than SerializationConfigurationException, as all tagged output attributes do.
	/// </summary>
	public OutputArrayTaggedAttribute(int startByteIndex, string requiredTag)
	{
		StartByteIndex = startByteIndex;
		RequiredTag = requiredTag;
		if (string.IsNullOrEmpty(requiredTag))
			throw new ArgumentException("Tagged APIs require a non-empty string to be supplied for the tag");
	}

	public override bool MatchesChunk(int chunkIndex, string chunkTag) => string.Equals(RequiredTag, chunkTag, StringComparison.Ordinal);
}




/// <summary>
/// Tag-matched output array that also carries offset settings: whether the offset counts bytes, the
/// alignment (1 by default), the size of the prepended offset and whether the offset comes before
/// the length. Matching uses only the tag.
/// </summary>
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
public class OutputArrayChunkSpanTaggedAttribute : ApiOutputArrayBaseAttribute
{
	public string RequiredTag { get; }

	public bool IsOffsetInBytes { get; set; } = false;
	public int Alignment { get; init; } = 1;
	/// <summary>
	/// Because the member is required, every usage must set it in its initializer, so the default
	/// of 1 is always replaced.
	/// </summary>
	public required int PrependedOffsetByteSize { get; init; } = 1;
	public bool IsOffsetBeforeLength { get; set; } = true;

	public OutputArrayChunkSpanTaggedAttribute(int startByteIndex, string requiredTag)
	{
		StartByteIndex = startByteIndex;
		RequiredTag = requiredTag;
		if (string.IsNullOrEmpty(requiredTag))
			throw new ArgumentException("Tagged APIs require a non-empty string to be supplied for the tag");
	}

	public override bool MatchesChunk(int chunkIndex, string chunkTag) => string.Equals(RequiredTag, chunkTag, StringComparison.Ordinal);
}




/// <summary>
/// Output object attribute for a range of chunks, using the same inclusive-range rule as
/// OutputArrayAttribute, where -1 means no upper bound.
/// </summary>
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
public class OutputObjectAttribute : ApiOutputObjectBaseAttribute
{
	public int StartChunkIndex { get; set; } = 0;
	public int EndChunkIndex { get; set; } = -1;        // -1 implies to end of SerializationContext instances

	public OutputObjectAttribute(int startByteIndex)
	{
		StartByteIndex = startByteIndex;
	}

	public override bool MatchesChunk(int chunkIndex, string chunkTag) => (chunkIndex >= StartChunkIndex) && ((EndChunkIndex == -1) || ((chunkIndex >= 0) && (chunkIndex <= EndChunkIndex)));
}




[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
public class OutputObjectTaggedAttribute : ApiOutputObjectBaseAttribute
{
	public string RequiredTag { get; }

	public OutputObjectTaggedAttribute(int startByteIndex, string requiredTag)
	{
		StartByteIndex = startByteIndex;
		RequiredTag = requiredTag;
		if (string.IsNullOrEmpty(requiredTag))
			throw new ArgumentException("Tagged APIs require a non-empty string to be supplied for the tag");
	}

	public override bool MatchesChunk(int chunkIndex, string chunkTag) => string.Equals(RequiredTag, chunkTag, StringComparison.Ordinal);
}




[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
public class OutputPrimitiveAttribute : ApiOutputPrimitiveBaseAttribute
{
	/// <summary>
	/// Both bounds have set accessors and can be given as named arguments. Keeping EndChunkIndex at
	/// -1 covers every chunk from StartChunkIndex on.
	/// </summary>
	public int StartChunkIndex { get; set; } = 0;
	public int EndChunkIndex { get; set; } = -1;        // -1 implies to end of SerializationContext instances

	public OutputPrimitiveAttribute(int startByteIndex)
	{
		StartByteIndex = startByteIndex;
	}

	public override bool MatchesChunk(int chunkIndex, string chunkTag) => (chunkIndex >= StartChunkIndex) && ((EndChunkIndex == -1) || ((chunkIndex >= 0) && (chunkIndex <= EndChunkIndex)));
}




[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
public class OutputPrimitiveTaggedAttribute : ApiOutputPrimitiveBaseAttribute
{
	public string RequiredTag { get; }

	public OutputPrimitiveTaggedAttribute(int startByteIndex, string requiredTag)
	{
		StartByteIndex = startByteIndex;
		RequiredTag = requiredTag;
		if (string.IsNullOrEmpty(requiredTag))
			throw new ArgumentException("Tagged APIs require a non-empty string to be supplied for the tag");
	}

	public override bool MatchesChunk(int chunkIndex, string chunkTag) => string.Equals(RequiredTag, chunkTag, StringComparison.Ordinal);
}




[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
public class OutputStringAttribute : ApiOutputStringBaseAttribute
{
	/// <summary>
	/// Here the chunk bounds are init-only, while the other untagged output attributes use set
	/// accessors. The matching rule is the same.
	/// </summary>
	public int StartChunkIndex { get; init; } = 0;
	public int EndChunkIndex { get; init; } = -1;        // -1 implies to end of SerializationContext instances

	public OutputStringAttribute(int startByteIndex)
	{
		StartByteIndex = startByteIndex;
	}

	public override bool MatchesChunk(int chunkIndex, string chunkTag) => (chunkIndex >= StartChunkIndex) && ((EndChunkIndex == -1) || ((chunkIndex >= 0) && (chunkIndex <= EndChunkIndex)));
}




[AttributeUsage(AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
public class OutputStringTaggedAttribute : ApiOutputStringBaseAttribute
{
	public string RequiredTag { get; init; }

	public OutputStringTaggedAttribute(int startByteIndex, string requiredTag)
	{
		StartByteIndex = startByteIndex;
		RequiredTag = requiredTag;
		if (string.IsNullOrEmpty(requiredTag))
			throw new ArgumentException("Tagged APIs require a non-empty string to be supplied for the tag");
	}

	public override bool MatchesChunk(int chunkIndex, string chunkTag) => string.Equals(RequiredTag, chunkTag, StringComparison.Ordinal);
}




/// <summary>
/// Record-member attribute for a single primitive value at StartByteIndex, usable on fields and
/// properties only.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = false)]
public class PrimitiveAttribute : RecordSerializationBaseAttribute
{
	public PrimitiveAttribute(int startByteIndex)
	{
		StartByteIndex = startByteIndex;
	}
}
