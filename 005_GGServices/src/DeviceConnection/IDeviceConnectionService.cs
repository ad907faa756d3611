using GG.Models.DeviceConnection;
using GG.Models.Loadouts;
using System.Collections.Generic;

namespace GG.Services.DeviceConnection
{
    /// <summary>
    /// Caches devices for loadouts; IsReady comes back together with the cached list.
    /// </summary>
    public interface IDeviceConnectionService
    {
        void RegisterDeviceConnectedEvent();

        void PreConnect(DevicePreConnectData data);

        void EngineDevicePreConnectionComplete();

        void CacheDevices(UpdateDevicesPayloadV1 devicesPayload);

        (IReadOnlyList<LoadoutDeviceNoStatus> Devices, bool IsReady) GetCachedLoadoutsEligibleDevices();
    }
}
