using System.Linq;
using SteelSeries.GG.DeviceIO.InternalInterfaces;
using SteelSeries.GG.DeviceIO.Models;

namespace SteelSeries.GG.DeviceIO
{
    /// <summary>
    /// Keeps the devices that DeviceFilterParams asks for: every SteelSeries device when
    /// IncludeAllSteelSeriesDevices is set, and each AdditionalDevices match, which must also
    /// have a usable file handle when RequireFileHandle is set.
    /// </summary>
    internal sealed class DeviceFilter : IDeviceFilter
    {
        internal const ushort SteelSeriesVendorId = 0x1038;

        private DeviceFilterParams _filterParams = new();

        public void SetDeviceFilterParams(DeviceFilterParams filterParams)
        {
            _filterParams = filterParams;
        }

        public bool CheckFilter(IHidInfo hidInfo)
        {
            var deviceInfo = hidInfo.GetDeviceInfo();

            if (_filterParams.IncludeAllSteelSeriesDevices && deviceInfo.Vid == SteelSeriesVendorId)
            {
                return true;
            }

            return _filterParams.AdditionalDevices.Any(filter => filter.Vid == deviceInfo.Vid
                    && filter.Pid == deviceInfo.Pid
                    && filter.ConnectionType == deviceInfo.ConnectionType)
                && (!_filterParams.RequireFileHandle || deviceInfo.ValidHandlePossible);
        }
    }
}
