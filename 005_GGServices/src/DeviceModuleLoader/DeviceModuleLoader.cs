/*
 * Loads, unloads and locks device plugin modules as device interfaces appear and disappear.
 * Connect and disconnect events from the IO library, plus an initial scan in Initialize, are
 * matched against the module manifest. The matched module is acquired to a folder, and its DLL is
 * loaded into its own PluginLoadContext and initialized. Every dictionary is guarded by one
 * monitor lock, which re-enters freely, so the private helpers can be called both from inside and
 * outside a locked region. Each load, unload, lock and unlock sends a message to the Service
 * connection group, together with the module's cached engine id.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using GG.Models;
using GG.Models.Eventing;
using GG.Models.Exceptions;
using GG.Models.WebSocket.Events;
using GG.Services.EventManager;
using GG.Services.Socket.Server;
using GG.Services.Utilities;
using Microsoft.Extensions.DependencyInjection;
using SteelSeries.GG.DeviceIO;
using SteelSeries.GG.DeviceIO.Models;
using SteelSeries.GG.DeviceModuleInterface;
using SteelSeries.GG.Logging;

namespace GG.Services.DeviceModuleLoader;

public class DeviceModuleLoader : IDeviceModuleLoader
{
    private readonly IDeviceModuleLocksRepository _deviceModuleLocksRepository;
    private readonly ModuleInformationService.IModuleInformationService _moduleInformationService;
    private readonly ModuleAcquisitionService.IModuleAcquisitionService _moduleAcquisitionService;
    private readonly IIOLib _ioLib;
    private readonly IServiceProvider _serviceProvider;
    private readonly IEventManagerService _eventManagerService;
    private readonly ILogger _logger;
    private readonly IModuleLifecycleEventingService _moduleLifecycleEventingService;
    /// <summary>
    /// Keyed by module id: the load context, the live module instance, and the reader-writer lock
    /// that GetModuleInstance hands out for reads and UnloadPluginContext takes for writing.
    /// </summary>
    private readonly Dictionary<string, (PluginLoadContext, IDeviceModuleInterfaceV1, ReaderWriterLockSlim)> _loadedPlugins = new();
    /// <summary>
    /// The DLL path is cached at acquisition and kept while a module is locked, so UnlockModule can
    /// load it later without acquiring it again; it is removed only by UnloadModule.
    /// </summary>
    private readonly Dictionary<string, string> _pluginPaths = new();
    /// <summary>
    /// Lock flags mirror the repository. Once a module id has been seen it always has an entry,
    /// because CreateLockEntry is called before any read of this map.
    /// </summary>
    private readonly Dictionary<string, bool> _lockedPlugins = new();
    /// <summary>
    /// Engine ids are filled from each fetched manifest and never removed, so a module keeps its
    /// last known id even if a later manifest leaves it out.
    /// </summary>
    private readonly Dictionary<string, int> _moduleEngineIds = new();
    /// <summary>
    /// Guards all four dictionaries. C# lock is re-entrant, so the nested locks in helpers such as
    /// CreateLockEntry do not deadlock when called from inside this lock.
    /// </summary>
    private readonly object _moduleLock = new();

    public DeviceModuleLoader(
        IDeviceModuleLocksRepository deviceModuleLocksRepository,
        ModuleInformationService.IModuleInformationService moduleInformationService,
        ModuleAcquisitionService.IModuleAcquisitionService moduleAcquisitionService,
        IIOLib ioLib,
        IServiceProvider serviceProvider,
        IEventManagerService eventManagerService,
        ILogger logger,
        IModuleLifecycleEventingService moduleLifecycleEventingService
    )
    {
        _deviceModuleLocksRepository =
            deviceModuleLocksRepository ?? throw new ArgumentNullException(nameof(deviceModuleLocksRepository));
        _moduleInformationService =
            moduleInformationService ?? throw new ArgumentNullException(nameof(moduleInformationService));
        _moduleAcquisitionService =
            moduleAcquisitionService ?? throw new ArgumentNullException(nameof(moduleAcquisitionService));
        _ioLib = ioLib ?? throw new ArgumentNullException(nameof(ioLib));
        _serviceProvider = serviceProvider ?? throw new ArgumentNullException(nameof(serviceProvider));
        _eventManagerService = eventManagerService ?? throw new ArgumentNullException(nameof(eventManagerService));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _moduleLifecycleEventingService = moduleLifecycleEventingService ??
                                          throw new ArgumentNullException(nameof(moduleLifecycleEventingService));
        // Seeds the in-memory lock flags from persisted state before any event handler can read
        // them.
        foreach (var lockEntry in _deviceModuleLocksRepository.GetDeviceModuleLocks())
        {
            var (moduleId, locked) = lockEntry;
            _lockedPlugins[moduleId] = locked;
        }

        // Subscription happens in the constructor, so connection events can arrive before
        // Initialize runs; LoadModule's already-loaded check keeps a module from loading twice.
        _ioLib.DeviceInterfaceConnected += OnDeviceInterfaceConnected;
        _ioLib.DeviceInterfaceDisconnected += OnDeviceInterfaceDisconnected;
    }

    public event EventHandler<ModuleDeviceConnectedEventArgs>? ModuleDeviceConnected;
    public event EventHandler<ModuleDeviceDisconnectedEventArgs>? ModuleDeviceDisconnected;
    public event EventHandler<ModuleOnboardProfilesReadyEventArgs>? ModuleOnboardProfilesReady;

    /// <summary>
    /// Scans the interfaces that are already connected and handles them as if they had just
    /// connected. The handlers run concurrently and are awaited together. If the IO library throws
    /// InvalidOperationException, the whole pass is skipped.
    /// </summary>
    public async Task Initialize()
    {
        IEnumerable<DeviceInfo> connectedInterfaces;
        try
        {
            connectedInterfaces = _ioLib.GetDevices();
        }
        catch (InvalidOperationException e)
        {
            _logger.Debug(e,
                "[DeviceModuleLoader] Unable to enumerate device interfaces because IOLib is not initialized yet. Skipping initialization pass.");
            return;
        }

        var initializationTasks = new List<Task>();
        foreach (var deviceInfo in connectedInterfaces)
        {
            var connectedInterface = ToDeviceInterfaceInfo(deviceInfo);
            _logger.Debug(
                $"[DeviceModuleLoader] Found connected interface during initialization for VID=0x{connectedInterface.Vid:X4}, PID=0x{connectedInterface.Pid:X4}, Usage=0x{connectedInterface.Usage:X4}, UsagePage=0x{connectedInterface.UsagePage:X4}, InterfaceNum={connectedInterface.InterfaceNum?.ToString() ?? "null"}.");
            initializationTasks.Add(HandleDeviceInterfaceConnectedAsync(deviceInfo));
        }

        await Task.WhenAll(initializationTasks).ConfigureAwait(false);
    }

    /// <summary>
    /// Finds the manifest module for an interface and acquires and loads it unless it is locked. It
    /// returns the module info even when acquisition fails or the module is locked, so the caller
    /// still raises ModuleDeviceConnected. It returns null only when no module matches or when
    /// loading the plugin context fails.
    /// </summary>
    public async Task<ModuleInfo?> LoadModule(DeviceInterfaceInfo deviceInterface)
    {
        // The manifest is awaited before taking the lock, because C# does not allow await inside a
        // lock block.
        var manifest = await _moduleInformationService.GetModulesManifest().ConfigureAwait(false);
        UpdateEngineIdCache(manifest);
        // The first module in manifest order that has any matching supported interface wins; later
        // modules that also match are ignored.
        var moduleInfo = manifest.Modules.FirstOrDefault(m =>
            m.SupportedDeviceInterfaces.Any(moduleDeviceInterface =>
                IsMatchingDeviceInterface(moduleDeviceInterface, deviceInterface)
            )
        );

        if (moduleInfo == null)
        {
            _logger.Debug(
                $"[DeviceModuleLoader] No module found in manifest for VID=0x{deviceInterface.Vid:X4}, PID=0x{deviceInterface.Pid:X4}, Usage=0x{deviceInterface.Usage:X4}, UsagePage=0x{deviceInterface.UsagePage:X4}, InterfaceNum={deviceInterface.InterfaceNum?.ToString() ?? "null"}. Skipping load."
            );
            return null;
        }

        var moduleId = moduleInfo.Id;

        lock (_moduleLock)
        {
            // Guarantees the lookup into _lockedPlugins further down finds a key; a new module
            // starts out unlocked and is persisted that way.
            CreateLockEntry(moduleId);

            if (_loadedPlugins.ContainsKey(moduleId))
            {
                _logger.Debug($"[DeviceModuleLoader] Module '{moduleId}' is already loaded.");
                return moduleInfo;
            }

            _logger.Debug(
                $"[DeviceModuleLoader] Loading module '{moduleInfo.Id}' (version {moduleInfo.Version}) for VID=0x{deviceInterface.Vid:X4}, PID=0x{deviceInterface.Pid:X4}, Usage=0x{deviceInterface.Usage:X4}, UsagePage=0x{deviceInterface.UsagePage:X4}, InterfaceNum={deviceInterface.InterfaceNum?.ToString() ?? "null"}.");

            var acquisitionPath = string.Empty;
            try
            {
                _logger.Debug($"[DeviceModuleLoader] Acquiring module '{moduleInfo.Id}' (version {moduleInfo.Version}).");
                acquisitionPath = _moduleAcquisitionService.AcquireModule(moduleInfo);
                _logger.Debug($"[DeviceModuleLoader] Successfully acquired module '{moduleInfo.Id}' at path '{acquisitionPath}'.");
            }
            catch (DeviceModuleNotFoundException e)
            {
                _logger.Error(e, $"[DeviceModuleLoader] Failed to acquire module '{moduleInfo.Id}'.");
                return moduleInfo;
            }

            // For example, moduleId "m1" acquired to folder F gives the path F/m1.dll; the DLL
            // name must equal the module id.
            var pluginDllPath = Path.Combine(acquisitionPath, $"{moduleId}.dll");
            _pluginPaths[moduleId] = pluginDllPath;

            // A locked module still gets its path cached, so unlocking it later can load it
            // immediately.
            if (_lockedPlugins[moduleId])
            {
                _logger.Debug($"[DeviceModuleLoader] Module '{moduleId}' is locked, do not load.");
            }
            else
            {
                if (!LoadPluginContext(moduleId))
                {
                    _logger.Error("Failed to load module " + moduleId);
                    return null;
                }
            }
        }

        return moduleInfo;
    }

    /// <summary>
    /// Unloads the module matching a disconnected interface, unless any currently enumerated device
    /// still matches one of the module's supported interfaces. In that case it returns null and the
    /// caller raises no disconnect event.
    /// </summary>
    public async Task<ModuleInfo?> UnloadModule(DeviceInterfaceInfo deviceInterface)
    {
        var manifest = await _moduleInformationService.GetModulesManifest().ConfigureAwait(false);
        UpdateEngineIdCache(manifest);
        var moduleInfo = manifest.Modules.FirstOrDefault(m =>
            m.SupportedDeviceInterfaces.Any(moduleDeviceInterface =>
                IsMatchingDeviceInterface(moduleDeviceInterface, deviceInterface)
            )
        );

        if (moduleInfo == null)
        {
            _logger.Debug(
                $"[DeviceModuleLoader] No module found in manifest for VID=0x{deviceInterface.Vid:X4}, PID=0x{deviceInterface.Pid:X4}, Usage=0x{deviceInterface.Usage:X4}, UsagePage=0x{deviceInterface.UsagePage:X4}, InterfaceNum={deviceInterface.InterfaceNum?.ToString() ?? "null"}. Skipping unload."
            );
            return null;
        }

        var moduleId = moduleInfo.Id;

        lock (_moduleLock)
        {
            CreateLockEntry(moduleId);

            // Another connected interface that the module supports still needs it: it stays loaded,
            // and its device stays connected.
            if (_ioLib.GetDevices().Any(d => moduleInfo.SupportedDeviceInterfaces.Any(m => IsMatchingDeviceInterface(m, ToDeviceInterfaceInfo(d)))))
            {
                return null;
            }

            // Unloading is a no-op when the module was never loaded, for example while it is
            // locked. The cached path is still dropped, so a later unlock will not reload it.
            UnloadPluginContext(moduleId);
            _pluginPaths.Remove(moduleId);
        }

        return moduleInfo;
    }

    /// <summary>
    /// Marks a module locked, persists the flag, unloads any running instance and announces the
    /// lock. Calling it on an already-locked module does nothing and sends no message.
    /// </summary>
    public void LockModule(string moduleId)
    {
        lock (_moduleLock)
        {
            CreateLockEntry(moduleId);

            if (_lockedPlugins[moduleId])
            {
                return;
            }

            _lockedPlugins[moduleId] = true;
            _deviceModuleLocksRepository.SetLocked(moduleId, true);

            // The cached DLL path is left in place so that UnlockModule can reload the module.
            UnloadPluginContext(moduleId);

            var eventMessage = DeviceModuleLocked.Build(moduleId, GetEngineId(moduleId));
            _eventManagerService.SendMessage(
                eventMessage,
                ConnectionGroup.Service
            );
        }
    }

    /// <summary>
    /// Clears the lock and persists it. The module is reloaded only if its path is still cached,
    /// that is, if it was acquired and not since unloaded by a disconnect. The unlocked message is
    /// sent whether or not the reload succeeded.
    /// </summary>
    public void UnlockModule(string moduleId)
    {
        lock (_moduleLock)
        {
            CreateLockEntry(moduleId);

            if (!_lockedPlugins[moduleId])
            {
                return;
            }

            _lockedPlugins[moduleId] = false;
            _deviceModuleLocksRepository.SetLocked(moduleId, false);

            if (_pluginPaths.ContainsKey(moduleId))
            {
                LoadPluginContext(moduleId);
            }

            var eventMessage = DeviceModuleUnlocked.Build(moduleId, GetEngineId(moduleId));
            _eventManagerService.SendMessage(
                eventMessage,
                ConnectionGroup.Service
            );
        }
    }

    /// <summary>
    /// Adds a default unlocked entry for an unseen module id and writes it to the repository;
    /// existing entries are untouched.
    /// </summary>
    private void CreateLockEntry(string moduleId)
    {
        lock (_moduleLock)
        {
            if (!_lockedPlugins.ContainsKey(moduleId))
            {
                _lockedPlugins[moduleId] = false;
                _deviceModuleLocksRepository.SetLocked(moduleId, false);
            }
        }
    }

    /// <summary>
    /// Runs on the IO library's event thread and starts the async handler without awaiting it. The
    /// handler catches its own exceptions, so none escape into the discarded task.
    /// </summary>
    private void OnDeviceInterfaceConnected(object? sender, DeviceInterfaceConnectedEventArgs e)
    {
        _logger.Debug(
            $"[DeviceModuleLoader] Detected device interface connection: '{e.DeviceInfo.ProductName}'. Attempting to load module.");
        // Fire async loading without blocking event delivery.
        _ = HandleDeviceInterfaceConnectedAsync(e.DeviceInfo);
    }

    /// <summary>
    /// Loads the module for a connected interface and raises ModuleDeviceConnected whenever
    /// LoadModule returns module info. A missing module is logged at debug level; any other failure
    /// is logged as an error.
    /// </summary>
    private async Task HandleDeviceInterfaceConnectedAsync(DeviceInfo deviceInfo)
    {
        var connectedInterface = ToDeviceInterfaceInfo(deviceInfo);
        _logger.Debug(
            $"[DeviceModuleLoader] Handling device interface connection for VID=0x{connectedInterface.Vid:X4}, PID=0x{connectedInterface.Pid:X4}, Usage=0x{connectedInterface.Usage:X4}, UsagePage=0x{connectedInterface.UsagePage:X4}, InterfaceNum={connectedInterface.InterfaceNum?.ToString() ?? "null"}.");

        try
        {
            var loadedModule = await LoadModule(connectedInterface).ConfigureAwait(false);
            if (loadedModule != null)
            {
                ModuleDeviceConnected?.Invoke(this, new ModuleDeviceConnectedEventArgs
                {
                    ModuleId = loadedModule.Id,
                    DeviceInterface = connectedInterface,
                    ProductName = deviceInfo.ProductName
                });
            }
        }
        catch (DeviceModuleNotFoundException e)
        {
            _logger.Debug(e, "[DeviceModuleLoader] No matching module found for connected interface.");
        }
        catch (Exception e)
        {
            _logger.Error(e, "[DeviceModuleLoader] Failed handling interface connection.");
        }
    }

    /// <summary>
    /// The interface is converted before handing off, so the async handler does not depend on the
    /// event args object.
    /// </summary>
    private void OnDeviceInterfaceDisconnected(object? sender, DeviceInterfaceDisconnectedEventArgs e)
    {
        _logger.Debug(
            $"[DeviceModuleLoader] Detected device interface disconnection: '{e.DeviceInfo.ProductName}'.");
        var disconnectedInterface = ToDeviceInterfaceInfo(e.DeviceInfo);
        // Fire async unloading without blocking event delivery.
        _ = HandleDeviceInterfaceDisconnectedAsync(disconnectedInterface);
    }

    /// <summary>
    /// Mirrors the connect path: it raises ModuleDeviceDisconnected only when UnloadModule actually
    /// returns the module, and logs every exception as an error.
    /// </summary>
    private async Task HandleDeviceInterfaceDisconnectedAsync(DeviceInterfaceInfo disconnectedInterface)
    {
        _logger.Debug(
            $"[DeviceModuleLoader] Handling device interface disconnection for VID=0x{disconnectedInterface.Vid:X4}, PID=0x{disconnectedInterface.Pid:X4}, Usage=0x{disconnectedInterface.Usage:X4}, UsagePage=0x{disconnectedInterface.UsagePage:X4}, InterfaceNum={disconnectedInterface.InterfaceNum?.ToString() ?? "null"}.");

        try
        {
            var unloadedModule = await UnloadModule(disconnectedInterface).ConfigureAwait(false);
            if (unloadedModule != null)
            {
                ModuleDeviceDisconnected?.Invoke(this, new ModuleDeviceDisconnectedEventArgs
                {
                    ModuleId = unloadedModule.Id,
                    DeviceInterface = disconnectedInterface
                });
            }
        }
        catch (Exception e)
        {
            _logger.Error(e, "[DeviceModuleLoader] Failed handling interface disconnection.");
        }
    }

    private static DeviceInterfaceInfo ToDeviceInterfaceInfo(DeviceInfo deviceInfo)
    {
        return new DeviceInterfaceInfo
        {
            Vid = deviceInfo.Vid,
            Pid = deviceInfo.Pid,
            Usage = deviceInfo.Usage,
            UsagePage = deviceInfo.UsagePage,
            InterfaceNum = deviceInfo.InterfaceNumber
        };
    }

    /// <summary>
    /// VID, PID, Usage and UsagePage must all be equal. A manifest InterfaceNum of null matches any
    /// interface number. For example, a manifest value of 2 matches a connected interface number of
    /// 2 but not 3, and not null, since a nullable comparison with null is false.
    /// </summary>
    private static bool IsMatchingDeviceInterface(
        DeviceInterfaceInfo manifestInterface,
        DeviceInterfaceInfo connectedInterface
    )
    {
        return manifestInterface.Vid == connectedInterface.Vid
               && manifestInterface.Pid == connectedInterface.Pid
               && manifestInterface.Usage == connectedInterface.Usage
               && manifestInterface.UsagePage == connectedInterface.UsagePage
               && (manifestInterface.InterfaceNum is null || manifestInterface.InterfaceNum == connectedInterface.InterfaceNum);
    }

    /// <summary>
    /// Creates a load context for the cached DLL, instantiates the first suitable module type,
    /// registers it and initializes it. On success it sends the loaded message. It returns false
    /// when no path is cached, no type can be created, or Initialize throws; each failing step
    /// removes its own registration.
    /// </summary>
    private bool LoadPluginContext(string moduleId)
    {
        lock (_moduleLock)
        {
            if (!_pluginPaths.TryGetValue(moduleId, out var dllPath))
            {
                _logger.Error($"{moduleId} does not have a cached path to load.");
                return false;
            }

            _logger.Debug(
                $"[DeviceModuleLoader] Loading plugin assembly from '{dllPath}'.");
            var context = new PluginLoadContext(dllPath);
            var pluginAssembly = context.Load(dllPath);
            var deviceModule = CreateModuleInstance(pluginAssembly);
            if (deviceModule is null)
            {
                _logger.Debug(
                    $"[DeviceModuleLoader] No loadable module type implementing '{typeof(IDeviceModuleInterfaceV1).FullName}' was found for '{moduleId}'. Unloading module."
                );
                _loadedPlugins.Remove(moduleId);
                context.Unload();
                return false;
            }

            // The module is registered before PreInitialize and Initialize run, and a fresh
            // reader-writer lock is created for each load.
            _loadedPlugins[moduleId] = (context, deviceModule, new ReaderWriterLockSlim());
            // The lifecycle service receives a callback that re-raises onboard-profile readiness
            // as this class's ModuleOnboardProfilesReady event.
            _moduleLifecycleEventingService.PreInitialize(moduleId, deviceModule, args => { ModuleOnboardProfilesReady?.Invoke(this, args); });

            if (!TryInitializeModule(moduleId, deviceModule, context))
            {
                return false;
            }

            _logger.Debug(
                $"[DeviceModuleLoader] Initialized module type '{deviceModule.GetType().FullName}' for '{moduleId}'."
            );

            var eventMessage = DeviceModuleLoaded.Build(moduleId, GetEngineId(moduleId));
            _eventManagerService.SendMessage(
                eventMessage,
                ConnectionGroup.Service
            );
            return true;
        }
    }

    /// <summary>
    /// Returns an instance of the first exported type, in the order GetExportedTypes yields them,
    /// that is a concrete public class implementing the module interface. Constructor arguments are
    /// resolved from the service provider; if no type can be constructed, it returns null.
    /// </summary>
    private IDeviceModuleInterfaceV1? CreateModuleInstance(Assembly assembly)
    {
        var interfaceType = typeof(IDeviceModuleInterfaceV1);
        var exportedTypes = assembly.GetExportedTypes();
        foreach (var type in exportedTypes)
        {
            if (!type.IsClass || type.IsNotPublic || type.IsAbstract)
            {
                _logger.Debug(
                    $"[DeviceModuleLoader] Skipping type '{type.FullName}' because it is not a public non-abstract class.");
                continue;
            }

            if (!interfaceType.IsAssignableFrom(type))
            {
                _logger.Debug(
                    $"[DeviceModuleLoader] Skipping type '{type.FullName}' because it does not implement '{interfaceType.FullName}'.");
                continue;
            }

            object? instance = null;
            try
            {
                // ActivatorUtilities throws InvalidOperationException when it cannot resolve a
                // constructor parameter; other exceptions from the constructor propagate to the
                // caller.
                instance = ActivatorUtilities.CreateInstance(_serviceProvider, type);
            }
            catch (InvalidOperationException)
            {
                // Constructor arguments the service provider cannot resolve: the type is skipped below.
            }

            if (instance is not IDeviceModuleInterfaceV1
                deviceModule)
            {
                _logger.Debug(
                    $"[DeviceModuleLoader] Failed to create module instance for type '{type.FullName}'.");
                continue;
            }

            return deviceModule;
        }

        return null;
    }

    /// <summary>
    /// On an Initialize failure it notifies the lifecycle service, removes the registration,
    /// disposes its reader-writer lock and unloads the context, leaving no trace of the module in
    /// _loadedPlugins.
    /// </summary>
    private bool TryInitializeModule(
        string moduleId,
        IDeviceModuleInterfaceV1 deviceModule,
        PluginLoadContext pluginLoadContext
    )
    {
        try
        {
            deviceModule.Initialize();
            return true;
        }
        catch (Exception e)
        {
            _logger.Error(
                e,
                $"[DeviceModuleLoader] Failed to initialize module type '{deviceModule.GetType().FullName}' for '{moduleId}'. Unloading module.");
            _moduleLifecycleEventingService.OnInitializeError(moduleId, deviceModule);
            _loadedPlugins.Remove(moduleId, out var entry);
            // If the entry is missing, Remove yields a default tuple whose lock is null, hence the
            // null-conditional Dispose.
            entry.Item3?.Dispose();
            pluginLoadContext.Unload();
            return false;
        }
    }

    /// <summary>
    /// Removes a loaded module and tears it down: it notifies the lifecycle service, waits for the
    /// write lock so that outstanding readers finish, calls the module's Unload, then unloads the
    /// context and disposes the lock. The unloaded message is sent only when a module was actually
    /// removed.
    /// </summary>
    private void UnloadPluginContext(string moduleId)
    {
        lock (_moduleLock)
        {
            if (_loadedPlugins.Remove(moduleId, out var plugin))
            {
                _logger.Debug($"[DeviceModuleLoader] Unloading module '{moduleId}'.");
                _moduleLifecycleEventingService.OnUnload(moduleId, plugin.Item2);
                // The write lock blocks until every read lock handed out by GetModuleInstance has
                // been released. The module lock is held meanwhile, so no new reader can obtain
                // the instance.
                plugin.Item3.EnterWriteLock();
                try
                {
                    plugin.Item2.Unload();
                }
                catch (Exception e)
                {
                    _logger.Error(e, "error unloading device module " + moduleId);
                }
                finally
                {
                    // The load context is unloaded even when the module's own Unload threw.
                    plugin.Item1.Unload();
                    plugin.Item3.ExitWriteLock();
                    // Disposal comes after ExitWriteLock; disposing a ReaderWriterLockSlim while
                    // it is held throws.
                    plugin.Item3.Dispose();
                }

                var eventMessage = DeviceModuleUnloaded.Build(moduleId, GetEngineId(moduleId));
                _eventManagerService.SendMessage(
                    eventMessage,
                    ConnectionGroup.Service
                );
            }
        }
    }

    /// <summary>
    /// Modules with no engine id leave any earlier cached value untouched.
    /// </summary>
    private void UpdateEngineIdCache(ModulesManifest manifest)
    {
        lock (_moduleLock)
        {
            foreach (var moduleInfo in manifest.Modules)
            {
                if (moduleInfo.EngineId != null)
                {
                    _moduleEngineIds[moduleInfo.Id] = moduleInfo.EngineId.Value;
                }
            }
        }
    }

    /// <summary>
    /// Returns null for modules whose manifest entry has never carried an engine id.
    /// </summary>
    private int? GetEngineId(string moduleId)
    {
        lock (_moduleLock)
        {
            return _moduleEngineIds.TryGetValue(moduleId, out var engineId) ? engineId : null;
        }
    }

    /// <summary>
    /// Returns every module id seen so far, both locked and unlocked. The list is a snapshot copied
    /// under the lock, so callers can enumerate it after the lock is released.
    /// </summary>
    public IReadOnlyList<(string moduleId, bool locked, int? engineId)> GetLockedModules()
    {
        lock (_moduleLock)
        {
            var lockedModules = new List<(string moduleId, bool locked, int? engineId)>();


            lockedModules.AddRange(_lockedPlugins
                .Select(moduleLocked => (moduleLocked.Key, moduleLocked.Value, GetEngineId(moduleLocked.Key))));


            return lockedModules;
        }
    }

    /// <summary>
    /// Wraps the live instance with its per-module reader-writer lock. It throws
    /// DeviceModuleNotFoundException when the module is not loaded, including while it is locked or
    /// after a failed initialization.
    /// </summary>
    public ReadLockWrapper<IDeviceModuleInterfaceV1> GetModuleInstance(string moduleId)
    {
        lock (_moduleLock)
        {
            if (_loadedPlugins.TryGetValue(moduleId, out (PluginLoadContext, IDeviceModuleInterfaceV1, ReaderWriterLockSlim) value))
            {
                return new ReadLockWrapper<IDeviceModuleInterfaceV1>(value.Item2, value.Item3);
            }
        }

        throw new DeviceModuleNotFoundException($"device module for {moduleId} not loaded");
    }
}
