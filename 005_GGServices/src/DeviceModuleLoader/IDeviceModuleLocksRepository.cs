/*
 * Declares reading each module's lock state as id and flag pairs, and setting the lock for one
 * module.
 */
using System.Collections.Generic;
using GG.Database.Entities;

namespace GG.Services.DeviceModuleLoader;

public interface IDeviceModuleLocksRepository
{
    IEnumerable<(string ModuleId, bool Locked)> GetDeviceModuleLocks();
    void SetLocked(string moduleID, bool locked);
}
