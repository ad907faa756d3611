/*
 * A status value that reports its kind as a System.Enum, whose concrete type callers must inspect.
 */
using System;

namespace SteelSeries.GG.DeviceModuleInterface.GenericProperties;

public interface IGenericStatusPropertyData
{
    Enum GetStatusPropertyType();
}
