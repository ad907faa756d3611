/*
 * Declares reading configurations by device and user, and an upsert of generic property data for a
 * profile identified by a GUID string.
 */
using System.Collections.Generic;
using GG.Database.Entities;
using SteelSeries.GG.DeviceModuleInterface.GenericProperties;

namespace GG.Services.Configurations
{
    public interface IConfigurationRepository
    {
        IEnumerable<Configuration> GetAllForDevice(int deviceId, int userId);

        void UpsertProfileSettings(string profileGuid, int deviceId, int userId, Dictionary<GenericPropertyKey, IGenericPropertyData> properties);
    }
}
