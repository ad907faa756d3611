/*
 * Stores filter parameters and answers whether a given HID device passes them.
 */
using SteelSeries.GG.DeviceIO.Models;

namespace SteelSeries.GG.DeviceIO.InternalInterfaces;

internal interface IDeviceFilter
{
    void SetDeviceFilterParams(DeviceFilterParams filterParams);
    bool CheckFilter(IHidInfo hidInfo);
}
