using SteelSeries.GG.DeviceModuleInterface;
using SteelSeries.GG.DeviceModuleInterface.EventArguments;
using SteelSeries.GG.Logging;

namespace GG.Services.DeviceModuleLoader;

/// <summary>
///     Data carried by <see cref="IDeviceModuleLoader.ModuleDeviceConnected" />.
/// </summary>
public class ModuleDeviceConnectedEventArgs : EventArgs
{
    /// <summary>
    ///     Gets the identifier of the module that reported the device connection.
    /// </summary>
    public required string ModuleId { get; init; }

    /// <summary>
    ///     Gets the module's description of the device interface.
    /// </summary>
    public required DeviceInterfaceInfo DeviceInterface { get; init; }

    /// <summary>
    ///     Gets the marketing name of the device.
    /// </summary>
    public required string ProductName { get; init; }
}

/// <summary>
///     Data carried by <see cref="IDeviceModuleLoader.ModuleDeviceDisconnected" />.
/// </summary>
public class ModuleDeviceDisconnectedEventArgs : EventArgs
{
    /// <summary>
    ///     Gets the identifier of the module that reported the device disconnection.
    /// </summary>
    public required string ModuleId { get; init; }

    /// <summary>
    ///     Gets the module's description of the device interface that was disconnected.
    /// </summary>
    public required DeviceInterfaceInfo DeviceInterface { get; init; }
}

/// <summary>
///     Data carried by <see cref="IDeviceModuleLoader.ModuleOnboardProfilesReady" />.
/// </summary>
public class ModuleOnboardProfilesReadyEventArgs : EventArgs
{
    /// <summary>
    ///     Gets the identifier of the module that reported the onboard profiles.
    /// </summary>
    public required string ModuleId { get; init; }

    /// <summary>
    ///     Gets the onboard profiles data raised by the device module.
    /// </summary>
    public required IOnboardProfilesReadyData Data { get; init; }
}

/// <summary>
///     Wires runtime device-module onboard-profile events onto handlers owned by this service and forwards them as
///     <see cref="IDeviceModuleLoader.ModuleOnboardProfilesReady" /> notifications.
/// </summary>
public sealed class ModuleLifecycleEventingService : IModuleLifecycleEventingService
{
    private readonly ILogger _logger;
    private readonly Lock _handlerLock = new();
    private readonly Dictionary<string, EventHandler<OnboardProfilesReadyEventArgs>> _onboardProfilesReadyHandlers = new();

    /// <summary>
    ///     Initializes a new instance of the <see cref="ModuleLifecycleEventingService" /> class.
    /// </summary>
    /// <param name="logger">The logger.</param>
    public ModuleLifecycleEventingService(ILogger logger)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    /// <summary>
    ///     Wires a runtime per-module instance onto the event handlers. A no-op for modules that implement no
    ///     onboard-profile interface.
    /// </summary>
    /// <param name="moduleId">The identifier of the module being instantiated.</param>
    /// <param name="deviceModule">The instantiated device module.</param>
    /// <param name="forwardOnboardProfilesReady">
    ///     Forwards raised onboard-profile notifications to
    ///     <see cref="IDeviceModuleLoader.ModuleOnboardProfilesReady" />.
    /// </param>
    public void PreInitialize(
        string moduleId,
        IDeviceModuleInterfaceV1 deviceModule,
        Action<ModuleOnboardProfilesReadyEventArgs> forwardOnboardProfilesReady)
    {
        // Modules without the onboard-profile interface get no handler, and
        // UnregisterEventHandlers applies the same check, so the two stay symmetric.
        if (deviceModule is not IDeviceModuleOnboardProfileInterfaceV1 onboardProfileInterfaceV1)
        {
            return;
        }

        // The lambda captures moduleId and the forwarding delegate, so each module's handler tags
        // its notifications with its own ID.
        EventHandler<OnboardProfilesReadyEventArgs> handler = (_, args) =>
        {
            // Only V1 data exposes a profile count; any other data type is logged as "unknown" but
            // still forwarded unchanged.
            string profileCount = args.Data is OnboardProfilesReadyDataV1 v1 ? v1.Profiles.Count.ToString() : "unknown";
            _logger.Debug($"[DeviceModuleLoader] Forwarding OnboardProfilesReady for module '{moduleId}' with {profileCount} profile(s).");

            try
            {
                forwardOnboardProfilesReady(new ModuleOnboardProfilesReadyEventArgs
                {
                    ModuleId = moduleId,
                    Data = args.Data
                });
            }
            catch (Exception ex)
            {
                // A subscriber exception must never propagate back into the raising module.
                _logger.Error(ex, $"[DeviceModuleLoader] A subscriber to {nameof(IDeviceModuleLoader.ModuleOnboardProfilesReady)} threw for module '{moduleId}'.");
            }
        };

        // Subscribing and recording the handler happen under one lock, so a concurrent unregister
        // sees both or neither.
        lock (_handlerLock)
        {
            onboardProfileInterfaceV1.OnboardProfilesReady += handler;
            // One handler is kept per module ID. Calling this twice for the same ID replaces the
            // stored handler without detaching the first one, which then stays subscribed.
            _onboardProfilesReadyHandlers[moduleId] = handler;
        }
    }

    /// <summary>
    ///     Releases the module's event handlers when a load is aborted by an error. Normal termination is handled by
    ///     <see cref="OnUnload" />.
    /// </summary>
    /// <param name="moduleId">The identifier of the module.</param>
    /// <param name="deviceModule">The instantiated device module.</param>
    public void OnInitializeError(string moduleId, IDeviceModuleInterfaceV1 deviceModule)
    {
        UnregisterEventHandlers(moduleId, deviceModule);
    }

    /// <summary>
    ///     Releases the module's event handlers when the module is unloaded.
    /// </summary>
    /// <param name="moduleId">The identifier of the module being unloaded.</param>
    /// <param name="deviceModule">The device module being disposed.</param>
    public void OnUnload(string moduleId, IDeviceModuleInterfaceV1 deviceModule)
    {
        UnregisterEventHandlers(moduleId, deviceModule);
    }

    /// <summary>
    ///     Deregisters and forgets the event handler wired for <paramref name="moduleId" />, if any. Called from
    ///     <see cref="OnInitializeError" /> and <see cref="OnUnload" /> so that a module that is gone no longer
    ///     forwards events.
    /// </summary>
    private void UnregisterEventHandlers(string moduleId, IDeviceModuleInterfaceV1 deviceModule)
    {
        // Returns early for modules without the onboard-profile interface, since PreInitialize
        // never registered anything for them.
        if (deviceModule is not IDeviceModuleOnboardProfileInterfaceV1 onboardProfileInterfaceV1)
        {
            return;
        }

        lock (_handlerLock)
        {
            // Only the handler recorded for this ID is detached, so repeated calls, such as an
            // error followed by an unload, are harmless no-ops.
            if (_onboardProfilesReadyHandlers.Remove(moduleId, out EventHandler<OnboardProfilesReadyEventArgs>? handler))
            {
                onboardProfileInterfaceV1.OnboardProfilesReady -= handler;
            }
        }
    }
}
