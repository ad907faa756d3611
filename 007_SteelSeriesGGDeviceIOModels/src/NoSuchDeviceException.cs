/*
 * An exception type that offers the three usual constructors and adds no state beyond what
 * Exception provides.
 */
using System;

namespace SteelSeries.GG.DeviceIO.Models;

public class NoSuchDeviceException : Exception
{
	public NoSuchDeviceException()
	{
	}

	public NoSuchDeviceException(string message) : base(message)
	{
	}

	public NoSuchDeviceException(string message, Exception inner) : base(message, inner)
	{
	}
}
