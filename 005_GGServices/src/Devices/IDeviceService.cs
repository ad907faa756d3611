using System.Collections.Generic;
using System.Threading.Tasks;
using GG.Models.Devices;

namespace GG.Services.Devices
{
    /// <summary>
    /// Device queries for the UI and catalog sync.
    /// </summary>
    public interface IDeviceService
    {
        IReadOnlyList<Device> GetDevices();

        /// <summary>
        /// Returns devices the user sees in the UI: plugged in + historically connected.
        /// </summary>
        IReadOnlyList<Device> GetUserDevices();

        /// <summary>
        /// Returns only currently-connected devices.
        /// </summary>
        IReadOnlyList<Device> GetConnectedDevices();

        /// <summary>
        /// Fetch the device catalogue and reconcile the local Device table with it.
        /// </summary>
        Task SyncDeviceCatalogFromManifest();
    }
}
