/*
 * Access bit flags in which Read | Write gives 3 and None (0) grants neither.
 */
using System;

namespace SteelSeries.GG.DeviceIO.Models;

[Flags]
public enum DeviceConfigurationFileAccess
{
	None			= 0,
	Read			= 1,
	Write			= 2,
}
