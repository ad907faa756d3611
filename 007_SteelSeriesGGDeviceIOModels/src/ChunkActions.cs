/*
 * Bit flags that can be combined with OR, so Write | Read gives 6 and None (0) means no bits set.
 */
using System;

namespace SteelSeries.GG.DeviceIO.Models;

[Flags]
public enum ChunkActions
{
	None				= 0,
	Configure			= 1,
	Write				= 2,
	Read				= 4,
	Sleep				= 8,
}
