using System;
using SteelSeries.GG.DeviceModuleInterface;

namespace GG.Services.DeviceModuleLoader;

/// <summary>
/// Publishes module lifecycle events; PreInitialize passes the onboard-profiles event on through
/// the given callback.
/// </summary>
public interface IModuleLifecycleEventingService
{
    void PreInitialize(string moduleId, IDeviceModuleInterfaceV1 deviceModule,
        Action<ModuleOnboardProfilesReadyEventArgs> forwardOnboardProfilesReady);

    /// <summary>
    /// Publish the ModuleInitializeError lifecycle event for a module whose Initialize() call failed.
    /// </summary>
    void OnInitializeError(string moduleId, IDeviceModuleInterfaceV1 deviceModule);

    void OnUnload(string moduleId, IDeviceModuleInterfaceV1 deviceModule);
}
