/*
 * Signals a status validation failure during deserialization. When metadata is given, it is kept
 * on the exception and the message is prefixed with the member name, the member's type and the
 * top-level type.
 */
using System.Runtime.CompilerServices;
using SteelSeries.GG.DeviceModuleInterface.Serialization.AttributeProcessing;

namespace SteelSeries.GG.DeviceModuleInterface.Serialization.Exceptions;

public class StatusValueValidationException : Exception
{
	public ICallMetadata? Metadata { get; init; }

	public StatusValueValidationException() {}

	public StatusValueValidationException(string message) : base(message) {}

	public StatusValueValidationException(string message, Exception innerException) : base(message, innerException) {}

	public StatusValueValidationException(string message, ICallMetadata metadata) : base(PrefixMessage(message, metadata))
	{
		Metadata = metadata;
	}

	/// <summary>
	/// Uses short type names, and the caller's message follows the colon at the end.
	/// </summary>
	private static string PrefixMessage(string message, ICallMetadata metadata)
	{
		return string.Format(
			"Status validation failed at exception level deserializing member {0} ({1}) of type {2}: {3}",
			[metadata.MemberName, metadata.MemberType.Name, metadata.TopLevelType.Name, message]);
	}
}
