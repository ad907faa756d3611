using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using GG.Services.Utilities;
using SteelSeries.GG.DeviceModuleInterface;

namespace GG.Services.DeviceModuleLoader;

/// <summary>
/// Loads and unloads device modules and raises events when devices connect, disconnect or have
/// onboard profiles ready.
/// </summary>
public interface IDeviceModuleLoader
{
    event EventHandler<ModuleDeviceConnectedEventArgs> ModuleDeviceConnected;
    event EventHandler<ModuleDeviceDisconnectedEventArgs> ModuleDeviceDisconnected;
    event EventHandler<ModuleOnboardProfilesReadyEventArgs> ModuleOnboardProfilesReady;

    /// <summary>
    /// Initializes the module loader so it can load the modules for plugged in devices.
    /// </summary>
    Task Initialize();

    /// <summary>
    /// Loads a device module into the running process.
    /// </summary>
    /// <param name="deviceInterface">Interface of the device module to load.</param>
    /// <returns>Info for the module load attempt.</returns>
    Task<ModuleInfo> LoadModule(DeviceInterfaceInfo deviceInterface);

    /// <summary>
    /// Unloads a device module from the running process.
    /// </summary>
    /// <param name="deviceInterface">Interface of the device module to unload.</param>
    /// <returns>Info for the module unload attempt.</returns>
    Task<ModuleInfo> UnloadModule(DeviceInterfaceInfo deviceInterface);

    /// <summary>
    /// Locked modules are reported by GetLockedModules together with their engine id, if any.
    /// </summary>
    void LockModule(string moduleId);

    void UnlockModule(string moduleId);

    IReadOnlyList<(string moduleId, bool locked, int? engineId)> GetLockedModules();

    /// <summary>
    /// The instance is handed out inside a read-lock wrapper.
    /// </summary>
    ReadLockWrapper<IDeviceModuleInterfaceV1> GetModuleInstance(string moduleId);
}
