/*
 * Declares device record operations: recording a connection by module name, product name and
 * product id, recording a disconnection by module name, listing all or connected devices, and
 * syncing a catalog.
 */
using GG.Database.Entities;
using System.Collections.Generic;

namespace GG.Services.Devices
{
    public interface IDeviceRepository
    {
        Device DeviceConnected(string moduleName, string productName, int connectedProductId);

        void RecordDisconnected(string moduleName);

        IEnumerable<Device> GetAll();

        IEnumerable<Device> GetConnected();

        void SyncCatalog(IReadOnlyList<DeviceCatalogEntry> entries);
    }
}
