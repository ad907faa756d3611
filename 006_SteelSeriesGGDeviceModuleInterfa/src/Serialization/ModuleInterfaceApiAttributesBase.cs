/*
 * Defines the shared base attributes and settings behind the serialization attributes. These are
 * array settings (maximum length, whether the length counts bytes, size of the prepended length),
 * string settings (encoding, byte length, optional null termination), a record of a device's
 * report sizes and report id, and the status check that decides whether an input status value
 * means success.
 */
using System;

using SteelSeries.GG.DeviceModuleInterface.Serialization.Exceptions;
using SteelSeries.GG.DeviceModuleInterface.Serialization.AttributeProcessing;


namespace SteelSeries.GG.DeviceModuleInterface.Serialization;


[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, Inherited = true, AllowMultiple = false)]
public class ArrayAttribute : RecordSerializationBaseAttribute, IArrayAttributeProperties
{
	public required int MaximumLength { get; init; }
	public bool IsLengthInBytes { get; set; } = false;
	/// <summary>
	/// Because the member is required, each usage must set it, so the default of 1 never survives.
	/// </summary>
	public required int PrependedLengthByteSize { get; init; } = 1;

	public ArrayAttribute(int startByteIndex)
	{
		StartByteIndex = startByteIndex;
	}
}



/// <summary>
/// Sizes of the input, output and feature reports and the report id for a device. All four must be
/// set when the record is created.
/// </summary>
public record DeviceSerializationContext
{
	public required ushort InputReportSize { get; init; }
	public required ushort OutputReportSize { get; init; }
	public required ushort FeatureReportSize { get; init; }
	public required byte ReportId { get; init; }
}




public abstract class ApiInputArrayBaseAttribute : ApiSerializationBaseAttribute, IArrayAttributeProperties
{
	public required int MaximumLength { get; init; }
	public bool IsLengthInBytes { get; set; } = false;
	public required int PrependedLengthByteSize { get; init; } = 1;

	protected ApiInputArrayBaseAttribute() { }
}




public abstract class ApiInputObjectBaseAttribute : ApiSerializationBaseAttribute
{
	protected ApiInputObjectBaseAttribute() { }
}




public abstract class ApiInputPrimitiveBaseAttribute : ApiSerializationBaseAttribute
{
	/// <summary>
	/// Among the types shown, only ApiInputStatusGenericAttribute's constructor sets this to true.
	/// IsStatusAttribute exposes it, which lets callers tell status inputs from plain primitives.
	/// </summary>
	protected bool _isStatusAttribute { get; init; }

	public bool IsStatusAttribute() => _isStatusAttribute;

	protected ApiInputPrimitiveBaseAttribute() { }
}




// This class is used as a wrapper around the actual status value input as a primitive.
public abstract class ApiInputStatusBaseAttribute : ApiInputPrimitiveBaseAttribute
{
	public abstract bool Validate(object value, ICallMetadata metadata);

	protected ApiInputStatusBaseAttribute() { }
}


// This class is used as a wrapper around the actual status value input as a primitive.
public abstract class ApiInputStatusGenericAttribute<T> : ApiInputStatusBaseAttribute where T : unmanaged
{
	public required T[] SuccessValues { get; init; }
	public T[] ExceptionValues { get; init; } = Array.Empty<T>();

	protected ApiInputStatusGenericAttribute()
	{
		_isStatusAttribute = true;
		// unmanaged still admits enums, decimal and other structs, so this runtime check rejects
		// them. byte or int passes, but an enum type throws SerializationConfigurationException
		// when the attribute is built.
		if (!typeof(T).IsPrimitive)
			throw new SerializationConfigurationException("Generic type for InputStatus attribute (" + typeof(T).Name + ") is not a primitive");
	}

	/// <summary>
	/// Checks SuccessValues first, so a value listed in both arrays returns true, and a value in
	/// neither returns false. The boxed value must be exactly T: an int 0 passed to a byte
	/// attribute fails the pattern and throws SerializationArgumentException.
	/// </summary>
	public override bool Validate(object value, ICallMetadata metadata)
	{
		if (value is T convValue)
		{
			if (SuccessValues.Contains(convValue))
				return true;

			if (ExceptionValues.Contains(convValue))
				throw new StatusValueValidationException($"Status value ({convValue}) configured to throw exception", metadata);

			return false;
		}

		throw new SerializationArgumentException($"Status value being validated ({value}) is not of required type {typeof(T).Name}", metadata);
	}
}



public abstract class ApiInputStringBaseAttribute : ApiSerializationBaseAttribute
{
	public required SupportedStringEncodingType Encoding { get; init; }
	public required int ByteLength { get; init; }

	protected ApiInputStringBaseAttribute() { }
}




public abstract class ApiOutputArrayBaseAttribute : ApiSerializationBaseAttribute, IArrayAttributeProperties
{
	public required int MaximumLength { get; init; }
	public bool IsLengthInBytes { get; set; } = false;
	public required int PrependedLengthByteSize { get; init; } = 1;

	protected ApiOutputArrayBaseAttribute() { }
}




public abstract class ApiOutputObjectBaseAttribute : ApiSerializationBaseAttribute
{
	protected ApiOutputObjectBaseAttribute() { }
}




public abstract class ApiOutputPrimitiveBaseAttribute : ApiSerializationBaseAttribute
{
	protected ApiOutputPrimitiveBaseAttribute() { }
}




public abstract class ApiOutputStringBaseAttribute : ApiSerializationBaseAttribute
{
	public required SupportedStringEncodingType Encoding { get; init; }
	public required int ByteLength { get; init; }
	public bool StringRequiresNullTermination { get; init; } = false;

	protected ApiOutputStringBaseAttribute() { }
}
