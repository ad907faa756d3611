/*
 * Manages loadout profiles, each a named set of configs (type, metadata, config ID) with optional
 * game or custom bindings, stored through the loadouts repository. It deploys loadouts by
 * recording deploy times, merging in missing default configs and broadcasting the configs through
 * the event manager. When profiles are off it serves an in-memory config cache as a single virtual
 * loadout instead. New profiles get engine configs duplicated, or configs created from cached
 * presets, through HTTP calls to sub-apps. Initialize must run first: it creates and deploys the
 * default loadout and then subscribes to sub-app, scan and shortcut messages that drive later
 * deploys.
 */
using GG.Database.Entities;
using GG.Models.AnalyticsEvents;
using GG.Models.ApplicationScanning;
using GG.Models.AppKeyStore;
using GG.Models.Eventing;
using GG.Models.Exceptions;
using GG.Models.Loadouts;
using GG.Models.SubApps.Engine;
using GG.Models.WebSocket;
using GG.Models.WebSocket.Events;
using GG.Services.Analytics;
using GG.Services.AppKeyStore;
using GG.Services.AppScanner;
using GG.Services.ApplicationSettings;
using GG.Services.EventManager;
using GG.Services.HttpClients;
using GG.Services.KeyboardShortcuts;
using GG.Services.Socket.Server;
using GG.Services.Utilities;
using SteelSeries.GG.Logging;
using System;
using System.Buffers;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Json;
using System.Threading;
using System.Threading.Tasks;

namespace GG.Services.Loadouts;

/// <summary>
/// Most public methods branch on two settings: legacy mode means the eligibility flag is off, and
/// the profiles flag decides whether repository loadouts or the cached virtual loadout are used.
/// Several mutators throw LoadoutsProfilesDisabledException only when eligible but profiles are
/// off.
/// </summary>
public class LoadoutsService : ILoadoutsService
{
    /// <summary>
    /// The default loadout is found by this name plus having no bindings; the repository's name
    /// conflict on creation keeps a second one from being created.
    /// </summary>
    private const string DefaultLoadoutName = "Desktop";

    /// <summary>
    /// Setting keys read through the application settings service; each Is...On and IsLegacyMode
    /// check reads the current value on every call, so nothing here is cached.
    /// </summary>
    private const string AutoDeployLoadoutsKey = "autoDeployLoadouts";
    private const string LoadoutsEligibleKey = "loadoutsEligible";
    private const string QuicksetProfilesEnabledKey = "quicksetProfilesEnabled";
    /// <summary>
    /// These two keys are written to the app key store, not application settings, by
    /// SetDeviceFamilyEligible.
    /// </summary>
    private const string KeyboardEligibleKey = "loadoutsKeyboardEligible";
    private const string MouseEligibleKey = "loadoutsMouseEligible";

    // controls whether QuickSet presets are auto-applied when creating a new game profile
    private const string AutoApplyQuicksetPresetsKey = "autoApplyQuicksetPresets";
    private const string AutoApplyQuicksetMousePresetsKey = "autoApplyQuicksetMousePresets";
    private const string AutoApplyQuicksetSonarPresetsKey = "autoApplyQuicksetSonarPresets";

    /// <summary>
    /// Maps keyboard shortcut IDs to shortcut slots 1 to 5; KeyboardShortcutHandler reads it
    /// forward and ResetShortcutForLoadout searches it by value.
    /// </summary>
    private static readonly Dictionary<int, int> s_shortcutIndexByShortcutId = new()
    {
        { 69, 1 },
        { 70, 2 },
        { 71, 3 },
        { 72, 4 },
        { 73, 5 }
    };

    /// <summary>
    /// Sub-app action IDs map to the same five slots, so a sub-app action and a keyboard shortcut
    /// for the same slot end in the same KeyboardShortcutWithIndex call.
    /// </summary>
    private static readonly Dictionary<Guid, int> s_shortcutIndexBySubAppActionId = new()
    {
        { LoadoutsConstants.SubAppActionIdShortcut1, 1 },
        { LoadoutsConstants.SubAppActionIdShortcut2, 2 },
        { LoadoutsConstants.SubAppActionIdShortcut3, 3 },
        { LoadoutsConstants.SubAppActionIdShortcut4, 4 },
        { LoadoutsConstants.SubAppActionIdShortcut5, 5 }
    };

    /// <summary>
    /// Number of scanned applications, set from the last applications-scanned message and zero
    /// before any; only reported in profile added and deleted analytics.
    /// </summary>
    internal int _numGames;
    private readonly IAnalyticsService _analyticsService;
    private readonly IAppKeyStoreService _appKeyStoreService;
    private readonly IAppScannerService _appScannerService;
    private readonly IApplicationSettingsService _applicationSettingsService;
    private readonly IEventManagerService _eventManagerService;
    private readonly ILoadoutsOverlayService _loadoutsOverlayService;
    private readonly ILoadoutsRepository _loadoutsRepository;
    private readonly ILogger _logger;
    private readonly IHttpClientRepository _httpClientRepository;
    private readonly IKeyboardShortcutsService _keyboardShortcutsService;
    /// <summary>
    /// Guards _cachedConfigs; the cache is read and written from event handlers and public calls
    /// alike.
    /// </summary>
    private readonly Lock _cachedConfigsLock = new();
    /// <summary>
    /// Held by CreateDefaultLoadoutIfNoneExists and AddConfigToActiveLoadout, so adding a config to
    /// the active loadout cannot interleave with creating and seeding the default loadout.
    /// </summary>
    private readonly Lock _defaultLoadoutInitLock = new();
    /// <summary>
    /// Last known config per (type, metadata) pair; it backs the virtual loadout, seeds a newly
    /// created default loadout and fills the default loadout when profiles are enabled.
    /// </summary>
    internal readonly List<LoadoutsConfig> _cachedConfigs = [];
    private readonly Lock _cachedPresetsLock = new();
    /// <summary>
    /// Presets reported by sub-apps, each with the app name and create route needed to turn it into
    /// a config; guarded by _cachedPresetsLock.
    /// </summary>
    private readonly List<CachedPreset> _cachedPresets = [];

    /// <summary>
    /// Each dependency is required; a null argument throws ArgumentNullException naming the
    /// parameter.
    /// </summary>
    public LoadoutsService(
        IAnalyticsService analyticsService,
        IAppKeyStoreService appKeyStoreService,
        IAppScannerService appScannerService,
        IApplicationSettingsService applicationSettingsService,
        IEventManagerService eventManagerService,
        ILoadoutsOverlayService loadoutsOverlayService,
        ILoadoutsRepository loadoutsRepository,
        ILogger logger,
        IHttpClientRepository httpClientRepository,
        IKeyboardShortcutsService keyboardShortcutsService)
    {
        _analyticsService = analyticsService ?? throw new ArgumentNullException(nameof(analyticsService));
        _appKeyStoreService = appKeyStoreService ?? throw new ArgumentNullException(nameof(appKeyStoreService));
        _appScannerService = appScannerService ?? throw new ArgumentNullException(nameof(appScannerService));
        _applicationSettingsService = applicationSettingsService ?? throw new ArgumentNullException(nameof(applicationSettingsService));
        _eventManagerService = eventManagerService ?? throw new ArgumentNullException(nameof(eventManagerService));
        _loadoutsOverlayService = loadoutsOverlayService ?? throw new ArgumentNullException(nameof(loadoutsOverlayService));
        _loadoutsRepository = loadoutsRepository ?? throw new ArgumentNullException(nameof(loadoutsRepository));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        _httpClientRepository = httpClientRepository ?? throw new ArgumentNullException(nameof(httpClientRepository));
        _keyboardShortcutsService = keyboardShortcutsService ?? throw new ArgumentNullException(nameof(keyboardShortcutsService));
    }

    /// <summary>
    /// Order matters: the default loadout must exist before DeployInitialLoadout can pick it, and
    /// message handling is only hooked up after the startup deploy attempt.
    /// </summary>
    public void Initialize()
    {
        CreateDefaultLoadoutIfNoneExists();

        // A failing startup deploy is logged rather than thrown so the event subscription below
        // still happens.
        if (!IsLegacyMode() && IsProfilesEnabled())
        {
            try
            {
                DeployInitialLoadout();
            }
            catch (Exception exception)
            {
                _logger.Error($"error deploying initial loadout: {exception}");
            }
        }

        _eventManagerService.MessageSent += HandleMessageSentEvent;
    }

    /// <summary>
    /// Safe to call repeatedly: once the default loadout exists the repository's name conflict
    /// makes the creation return early.
    /// </summary>
    public void CreateDefaultLoadoutForConnectedDevice()
    {
        CreateDefaultLoadoutIfNoneExists();
    }

    /// <summary>
    /// Legacy mode is simply the eligibility setting being false.
    /// </summary>
    public bool IsLegacyMode()
    {
        return !_applicationSettingsService.GetBool(LoadoutsEligibleKey);
    }

    /// <summary>
    /// Auto deploy needs both its own setting and profiles enabled, so turning profiles off also
    /// turns auto deploy off.
    /// </summary>
    public bool IsAutoDeployOn()
    {
        return _applicationSettingsService.GetBool(AutoDeployLoadoutsKey) && IsProfilesEnabled();
    }

    public bool IsProfilesEnabled()
    {
        return _applicationSettingsService.GetBool(QuicksetProfilesEnabledKey);
    }

    /// <summary>
    /// Dispatches on the event name; other events are ignored. Payloads may convert to null and
    /// each handler checks for that. Every exception is logged with the event name, so nothing is
    /// thrown back into the event manager.
    /// </summary>
    private void HandleMessageSentEvent(object? sender, EventMessageSentEventArgs eventArgs)
    {
        try
        {
            var eventName = eventArgs.Message.Event;
            var rawData = eventArgs.Message.Data;

            if (eventName == SubAppReadyMessage.s_subAppReady)
            {
                SubAppReadyHandler();
            }
            else if (eventName == ApplicationsScannedMessage.s_applicationsScanned)
            {
                ApplicationsScannedEventHandler(rawData.ToEventData<ApplicationsScannedMessage.ApplicationsScannedData>());
            }
            else if (eventName == KeyboardShortcutMessage.s_keyboardShortcut)
            {
                KeyboardShortcutHandler(rawData.ToEventData<KeyboardShortcutMessage.KeyboardShortcutData>());
            }
            else if (eventName == SubAppActionsDataChangedMessage.s_subAppActionsDataChanged)
            {
                SubAppActionDataHandler(rawData.ToEventData<SubAppActionsDataChangedMessage.SubAppActionsDataChangedData>());
            }
        }
        catch (Exception exception)
        {
            _logger.Error($"error handling message sent event {eventArgs.Message.Event}: {exception}");
        }
    }

    /// <summary>
    /// Creates the "Desktop" loadout, seeds it with the cached configs, gives it its own copies of
    /// engine configs, announces it and deploys it. Each later step logs its own failure, so a
    /// failed seeding does not stop the announcement or deploy.
    /// </summary>
    private void CreateDefaultLoadoutIfNoneExists()
    {
        // Held for the whole method, so concurrent callers create, seed, duplicate and deploy one
        // at a time.
        using var _ = _defaultLoadoutInitLock.EnterScope();

        // Nothing is created in legacy mode or with profiles off; EnableProfiles sets the flag
        // before calling this for that reason.
        if (IsLegacyMode() || !IsProfilesEnabled())
        {
            return;
        }

        Guid loadoutId;
        try
        {
            // A name conflict is the signal that the default already exists, so every step below
            // is skipped.
            loadoutId = _loadoutsRepository.CreateLoadout(DefaultLoadoutName);
        }
        catch (LoadoutNameConflictException)
        {
            //create default loadout has already been done
            return;
        }
        catch (Exception e)
        {
            _logger.Error($"could not create default loadouts profile: {e}");
            return;
        }

        try
        {
            // ToConfigEntities yields lazily over _cachedConfigs, so the repository call that
            // consumes it runs inside the cache lock.
            using var _1 = _cachedConfigsLock.EnterScope();
            _loadoutsRepository.UpdateLoadoutConfigs(loadoutId, ToConfigEntities(loadoutId, _cachedConfigs));
        }
        catch (Exception e)
        {
            _logger.Error($"error updating with default loadout configs {e}");
        }

        try
        {
            // An empty preset map means every engine config copied from the cache is duplicated
            // for the new loadout.
            DuplicateEngineConfigsForNewProfileByLoadoutId(loadoutId, new Dictionary<GamePresetIdentifier, string>());
        }
        catch (Exception e)
        {
            _logger.Error($"error duplicating engine configs in Desktop profile creation: {e}");
        }

        // Sent even if seeding or duplication failed above, since the loadout itself now exists.
        _eventManagerService.SendMessage(DefaultLoadoutCreatedMessage.Build(), ConnectionGroup.All);

        try
        {
            // The public overload re-checks the mode flags and marks this loadout as manually
            // deployed, which also makes it the fallback GetLastManuallyDeployedLoadout returns.
            ManualDeployLoadout(loadoutId);
        }
        catch (Exception e)
        {
            _logger.Error($"error manually deploying default loadout: {e}");
        }
    }

    /// <summary>
    /// Re-reads the entity so the configs written just before are the ones duplicated; a missing
    /// loadout throws InvalidOperationException.
    /// </summary>
    private void DuplicateEngineConfigsForNewProfileByLoadoutId(Guid loadoutId, IReadOnlyDictionary<GamePresetIdentifier, string> appliedPresets)
    {
        var newProfileLoadout = _loadoutsRepository.GetLoadout(loadoutId) ?? throw new InvalidOperationException($"could not find loadout with ID '{loadoutId}' when attempting to duplicate engine configs");
        DuplicateEngineConfigsForNewProfile(newProfileLoadout, appliedPresets);
    }

    /// <summary>
    /// Duplicates every engine config whose ID did not come from an applied preset, running the
    /// requests together and blocking until all finish. Example: engine configs A and B with
    /// presets mapped to B duplicates only A. Each successful duplicate rewrites the entity's
    /// ConfigId in place, so the configs are saved only if at least one request succeeded.
    /// </summary>
    private void DuplicateEngineConfigsForNewProfile(LoadoutEntity loadout, IReadOnlyDictionary<GamePresetIdentifier, string> appliedPresets)
    {
        var configIdsFromPresets = appliedPresets.Values.ToHashSet();
        var duplicateEngineConfigTasks = loadout.Configs
            .Where(c => c.ConfigType == "engine" && !configIdsFromPresets.Contains(c.ConfigId))
            .Select(c => DuplicateEngineConfigAsync(c, loadout));
        var duplicatedConfigsResult = Task.WhenAll(duplicateEngineConfigTasks).GetAwaiter().GetResult();
        if (duplicatedConfigsResult.Any(duplicated => duplicated))
        {
            _loadoutsRepository.UpdateLoadoutConfigs(loadout.Id, loadout.Configs);
        }
    }

    /// <summary>
    /// Returns true only when a non-empty new ID was received and written into config; request
    /// failures and empty IDs are logged and return false, so one failed config does not stop the
    /// others.
    /// </summary>
    private async Task<bool> DuplicateEngineConfigAsync(LoadoutConfigEntity config, LoadoutEntity loadout)
    {
        string newConfigId;
        try
        {
            newConfigId = await RequestEngineConfigDuplicateAsync(config.ConfigId, loadout).ConfigureAwait(false);
        }
        catch (Exception exception)
        {
            _logger.Error($"err reading response after duplicating config with original ID {config.ConfigId}: {exception}");
            return false;
        }

        if (string.IsNullOrEmpty(newConfigId))
        {
            _logger.Error("Bad (empty) config ID in response after duplicating config with original ID " + config.ConfigId);
            return false;
        }

        config.ConfigId = newConfigId;
        return true;
    }

    /// <summary>
    /// Posts the loadout name (twice), its ID and the type "Game" to the engine's duplication route
    /// for the given config. A non-success status throws from EnsureSuccessStatusCode; a null body
    /// yields null.
    /// </summary>
    private async Task<string?> RequestEngineConfigDuplicateAsync(string engineConfigId, LoadoutEntity loadout)
    {
        var httpClient = _httpClientRepository.Resolve(Constants.SubApps.ENGINE)
                         ?? throw new InvalidOperationException("engine http client is not registered");

        var endpoint = new Uri(EngineRoutes.LoadoutsConfigDuplicationUri(engineConfigId), UriKind.Relative);
        var payload = new LoadoutsDuplicateConfigPayloadV2(
            loadout.Name,
            loadout.Name,
            loadout.Id.ToString(),
            "Game");

        using var response = await httpClient.PostAsync(endpoint, JsonContent.Create(payload))
                                            .ConfigureAwait(false);

        response.EnsureSuccessStatusCode();

        var result = await response.Content.ReadFromJsonAsync<LoadoutsDuplicateConfigResponseV2>()
                                         .ConfigureAwait(false);
        return result?.ConfigId;
    }

    /// <summary>
    /// With auto deploy on the default loadout is deployed, otherwise the last manually deployed
    /// one; if neither exists nothing happens.
    /// </summary>
    private void DeployInitialLoadout()
    {
        var initialLoadout = IsAutoDeployOn() ? GetDefaultLoadout() : GetLastManuallyDeployedLoadout();

        if (initialLoadout is null)
        {
            return;
        }

        // "automatic" updates only the deploy time, leaving the manual deploy time as it was.
        DeployLoadout(initialLoadout, "automatic");
    }

    /// <summary>
    /// A non-GUID ID, including "virtualLoadout", returns null instead of throwing.
    /// </summary>
    public Loadout? GetLoadout(string loadoutId)
    {
        if (!Guid.TryParse(loadoutId, out var guid))
        {
            return null;
        }

        var loadout = _loadoutsRepository.GetLoadout(guid);
        return loadout == null ? null : ToLoadout(loadout);
    }

    public Loadout? GetLoadoutForGame(string game)
    {
        var loadout = _loadoutsRepository.GetLoadoutForGame(game);
        return loadout == null ? null : ToLoadout(loadout);
    }

    public Loadout? GetLastManuallyDeployedLoadout()
    {
        var loadout = _loadoutsRepository.GetLastManuallyDeployedLoadout();
        return loadout == null ? null : ToLoadout(loadout);
    }

    /// <summary>
    /// Only a loadout named "Desktop" with no bindings counts, so a renamed default is not found
    /// and callers relying on it throw or log.
    /// </summary>
    public Loadout? GetDefaultLoadout()
    {
        var loadouts = _loadoutsRepository.GetAllLoadouts();
        var defaultLoadout = loadouts.FirstOrDefault(l =>
                l.Bindings.Count == 0 &&
                l.Name == DefaultLoadoutName);
        return defaultLoadout == null ? null : ToLoadout(defaultLoadout);
    }

    /// <summary>
    /// Falls back to the virtual loadout when profiles are off or the repository has no active
    /// loadout, so this never returns null in practice.
    /// </summary>
    public Loadout? GetActiveLoadout()
    {
        if (!IsProfilesEnabled())
        {
            return GetVirtualLoadout();
        }

        var loadout = _loadoutsRepository.GetActiveLoadout();
        return loadout == null ? GetVirtualLoadout() : ToLoadout(loadout);
    }

    /// <summary>
    /// The virtual loadout is appended only when asked for and profiles are off, so it never
    /// appears next to a real default.
    /// </summary>
    public List<Loadout> GetLoadouts(bool includeVirtualProfile)
    {
        var loadouts = _loadoutsRepository.GetAllLoadouts()
            .Select(ToLoadout)
            .ToList();

        if (includeVirtualProfile && !IsProfilesEnabled())
        {
            loadouts.Add(GetVirtualLoadout());
        }

        return loadouts;
    }

    /// <summary>
    /// Joins each binding with scanned game data by unique identifier. ToDictionary throws
    /// ArgumentException if two scanned games share an identifier.
    /// </summary>
    public List<LoadoutWithBindingData> GetLoadoutsWithBindingData(bool includeVirtualProfile)
    {
        var loadouts = GetLoadouts(includeVirtualProfile);
        var scannedGames = _appScannerService.GetScannedGames();
        var bindingDataMap = scannedGames.ToDictionary(
            game => game.UniqueIdentifier,
            game => new LoadoutBindingData
            {
                Name = game.Name,
                Directory = game.Directory,
                ExePath = game.ExecutablePath,
                ImagePath = game.ImagePath
            });

        return loadouts.Select(loadout => new LoadoutWithBindingData
        {
            Id = loadout.Id,
            Name = loadout.Name,
            CreationTime = loadout.CreationTime,
            LastDeployTime = loadout.LastDeployTime,
            LastManualDeployTime = loadout.LastManualDeployTime,
            Configs = loadout.Configs,
            Bindings = loadout.Bindings.Select(binding => new LoadoutBindingWithData
            {
                BindingType = binding.BindingType,
                BindingValue = binding.BindingValue,
                Data = binding.BindingType == "game" && !string.IsNullOrEmpty(binding.BindingValue)
                    ? bindingDataMap.GetValueOrDefault(binding.BindingValue) ?? new LoadoutBindingData()
                    : new LoadoutBindingData()
            }).ToList()
        }).ToList();
    }

    /// <summary>
    /// Returns a copy of the cache taken under the lock, so callers can change the list without
    /// affecting the cache. The "virtualLoadout" ID is matched as a literal string throughout this
    /// class.
    /// </summary>
    private Loadout GetVirtualLoadout()
    {
        using var _ = _cachedConfigsLock.EnterScope();
        return new Loadout
        {
            Id = "virtualLoadout",
            Name = "Active Configs",
            Configs = _cachedConfigs.ToList()
        };
    }

    /// <summary>
    /// Merges missing default configs, records the deploy time and announces a config change and
    /// overlay; it does not send configs to devices, callers do that. Guid.Parse throws for the
    /// virtual loadout ID.
    /// </summary>
    private Loadout DeployLoadout(Loadout loadout, string switchType)
    {
        // Done before the time update so the modified notification below reflects what was just
        // saved.
        var configsModified = AssignDefaultConfigsToLoadout(loadout);

        if (switchType == "automatic")
        {
            _loadoutsRepository.UpdateLoadoutDeployTime(Guid.Parse(loadout.Id));
        }
        else
        {
            _loadoutsRepository.UpdateLoadoutDeployAndManualDeployTime(Guid.Parse(loadout.Id));
        }

        if (configsModified)
        {
            NotifyLoadoutModified(loadout.Id);
        }

        if (!IsLegacyMode())
        {
            _loadoutsOverlayService.ShowLoadoutDeployedOverlay(loadout.Name, switchType);
        }

        return loadout;
    }

    /// <summary>
    /// Adds each default-loadout config whose (type, metadata) pair the loadout lacks. Example:
    /// default has engine/kbd and sonar/x, loadout has engine/kbd, so sonar/x is added and true
    /// returned. Returns false when off, nothing was missing, or saving failed.
    /// </summary>
    private bool AssignDefaultConfigsToLoadout(Loadout loadout)
    {
        if (IsLegacyMode() || !IsProfilesEnabled())
        {
            return false;
        }

        Loadout? defaultLoadout;
        try
        {
            defaultLoadout = GetDefaultLoadout();
        }
        catch (Exception e)
        {
            _logger.Error($"error getting default loadout: {e}");
            return false;
        }

        if (defaultLoadout is null)
        {
            _logger.Error("could not find default loadout to update configs from");
            return false;
        }

        var updated = false;
        var updatedConfigs = loadout.Configs.ToList();
        foreach (var defaultConfig in defaultLoadout.Configs)
        {
            // Matching ignores ConfigId, so a loadout keeps its own config for a device instead of
            // taking the default one.
            if (!loadout.Configs.Exists(c => c.ConfigType == defaultConfig.ConfigType && c.ConfigMetadata == defaultConfig.ConfigMetadata))
            {
                updatedConfigs.Add(defaultConfig);
                updated = true;
            }
        }

        if (updated)
        {
            try
            {
                var loadoutId = Guid.Parse(loadout.Id);
                _loadoutsRepository.UpdateLoadoutConfigs(loadoutId, ToConfigEntities(loadoutId, updatedConfigs));
            }
            catch (Exception e)
            {
                _logger.Error($"error updating with default loadout configs {e}");
                // On a failed save, loadout.Configs is left unchanged so the caller's copy matches
                // the repository.
                return false;
            }

            // Written back so callers such as DeployLoadout announce the merged list.
            loadout.Configs = updatedConfigs;
        }

        return updated;
    }

    /// <summary>
    /// Accepts any number of IDs so DeleteConfigFromAllLoadouts can report them in one message;
    /// with none, nothing is sent.
    /// </summary>
    private void NotifyLoadoutModified(params string[] loadoutIds)
    {
        if (loadoutIds.Length == 0)
        {
            return;
        }

        _eventManagerService.SendMessage(LoadoutModifiedMessage.Build(loadoutIds), ConnectionGroup.All);
    }

    /// <summary>
    /// Legacy mode bypasses the profiles check; otherwise a disabled profiles flag throws. A
    /// missing loadout throws InvalidOperationException.
    /// </summary>
    public void ManualDeployLoadout(Guid loadoutId)
    {
        if (!IsLegacyMode() && !IsProfilesEnabled())
        {
            throw new LoadoutsProfilesDisabledException();
        }

        var loadoutEntity = _loadoutsRepository.GetLoadout(loadoutId) ?? throw new InvalidOperationException($"loadout {loadoutId} does not exist");
        ManualDeployLoadout(ToLoadout(loadoutEntity), "manual");
    }

    /// <summary>
    /// Also reached from keyboard shortcuts, hence the repeated mode check. Deploying the already
    /// active loadout returns early with no time update, analytics or message.
    /// </summary>
    private void ManualDeployLoadout(Loadout loadout, string switchType)
    {
        if (!IsLegacyMode() && !IsProfilesEnabled())
        {
            throw new LoadoutsProfilesDisabledException();
        }

        var activeLoadoutId = _loadoutsRepository.GetActiveLoadoutId();
        if (activeLoadoutId?.ToString() == loadout.Id)
        {
            _logger.Debug("Early exit from DeployLoadout due to the loadout already being deployed");
            return;
        }

        var deployedLoadout = DeployLoadout(loadout, switchType);
        if (!IsLegacyMode())
        {
            _analyticsService.Track(new QuickSetProfileSwitchedEvent(
                    loadout.Name,
                    switchType,
                    GetAnalyticsProfileType(loadout),
                    "",
                    "",
                    ScannerType.None)
            );
        }
        // Manual and shortcut deploys ask devices to save to flash; the cache is then refreshed
        // only for pairs it already holds.
        NotifyLoadoutChange(deployedLoadout.Configs, loadout.Name, GetAnalyticsProfileType(loadout), saveToFlash: true);
        UpdateCachedConfigs(deployedLoadout.Configs);
    }

    /// <summary>
    /// Classifies by the virtual ID, then by the first binding only; an unrecognised binding type
    /// gives "Unknown".
    /// </summary>
    private static string GetAnalyticsProfileType(Loadout loadout)
    {
        if (loadout.Id == "virtualLoadout")
        {
            return "Virtual";
        }

        if (loadout.Bindings.Count == 0)
        {
            return "Default";
        }

        return loadout.Bindings[0].BindingType switch
        {
            "custom" => "Custom",
            "game" => "Game",
            _ => "Unknown"
        };
    }

    private void NotifyLoadoutChange(IReadOnlyList<LoadoutsConfig> configs, string profileName, string profileType, bool saveToFlash)
    {
        _eventManagerService.SendMessage(
            ForegroundAppOrLoadoutChangeMessage.BuildLoadoutChange(configs, profileName, profileType, saveToFlash: saveToFlash),
            ConnectionGroup.All);
    }

    /// <summary>
    /// Null configs produce a foreground-app-only message; otherwise the configs ride along in the
    /// same message.
    /// </summary>
    public void NotifyAppChange(
        AppChangeData appChange,
        IReadOnlyList<LoadoutsConfig>? loadoutConfigs,
        string profileName,
        string profileType,
        bool saveToFlash)
    {
        var appChangeData = new ForegroundAppOrLoadoutChangeMessage.ForegroundAppChangeData
        {
            Path = appChange.Path,
            Pid = appChange.Pid,
            Hwnd = appChange.Hwnd
        };

        var message = loadoutConfigs is null
            ? ForegroundAppOrLoadoutChangeMessage.BuildForegroundAppChange(appChangeData, profileName, profileType, saveToFlash: saveToFlash)
            : ForegroundAppOrLoadoutChangeMessage.BuildForegroundAppAndLoadoutChange(appChangeData, loadoutConfigs, profileName, profileType, saveToFlash: saveToFlash);
        _eventManagerService.SendMessage(message, ConnectionGroup.All);
    }

    /// <summary>
    /// Used when an app changes but no loadout configs can be sent, for instance after a failed
    /// deploy.
    /// </summary>
    public void NotifyAppChangeWithoutConfigs(AppChangeData appChange)
    {
        NotifyAppChange(appChange,
            loadoutConfigs: null,
            string.Empty,
            "Unknown",
            saveToFlash: false);
    }

    /// <summary>
    /// Callers receive deploy failures as exceptions, but listeners still get the app change
    /// without configs first. Automatic deploys never ask devices to save to flash.
    /// </summary>
    public void AutoDeployLoadout(Loadout loadout, AppChangeData appChange)
    {
        Loadout deployedLoadout;
        try
        {
            deployedLoadout = DeployLoadout(loadout, "automatic");
        }
        catch (Exception)
        {
            NotifyAppChangeWithoutConfigs(appChange);
            throw;
        }

        if (!IsLegacyMode())
        {
            _analyticsService.Track(new QuickSetProfileSwitchedEvent(
                                        deployedLoadout.Name,
                                        "automatic",
                                        GetAnalyticsProfileType(deployedLoadout),
                                        appChange.GameName,
                                        appChange.GameUid,
                                        appChange.GameStorefrontId));
        }

        NotifyAppChange(
            appChange,
            deployedLoadout.Configs,
            deployedLoadout.Name,
            GetAnalyticsProfileType(deployedLoadout),
            saveToFlash: false);
    }

    /// <summary>
    /// Passes allowAdditions false, so deployed configs replace cached entries with the same pair
    /// but never add new pairs.
    /// </summary>
    private void UpdateCachedConfigs(IEnumerable<LoadoutsConfig> configs)
    {
        foreach (var config in configs)
        {
            AddOrUpdateDefaultConfig(config, false);
        }
    }

    /// <summary>
    /// Cache entries are unique per (type, metadata) pair; an existing entry is replaced, and a
    /// missing one is added only when allowAdditions is true.
    /// </summary>
    private void AddOrUpdateDefaultConfig(LoadoutsConfig config, bool allowAdditions)
    {
        using var _ = _cachedConfigsLock.EnterScope();
        var index = _cachedConfigs.FindIndex(c => c.ConfigType == config.ConfigType && c.ConfigMetadata == config.ConfigMetadata);
        if (index >= 0)
        {
            _cachedConfigs[index] = config;
        }
        else if (allowAdditions)
        {
            _cachedConfigs.Add(config);
        }
    }

    /// <summary>
    /// Builds new config and binding lists, so changing the returned loadout's lists does not alter
    /// the entity.
    /// </summary>
    private static Loadout ToLoadout(LoadoutEntity entity)
    {
        return new Loadout
        {
            Id = entity.Id.ToString(),
            Name = entity.Name,
            CreationTime = entity.CreatedAt,
            LastDeployTime = entity.LastDeployTime,
            LastManualDeployTime = entity.LastManualDeployTime,
            Configs = entity.Configs.Select(c => new LoadoutsConfig
            {
                ConfigType = c.ConfigType,
                ConfigMetadata = c.ConfigMetadata,
                ConfigId = c.ConfigId
            }).ToList(),
            Bindings = entity.Bindings.Select(b => new LoadoutBinding
            {
                BindingType = b.BindingType,
                BindingValue = b.BindingValue
            }).ToList(),
        };
    }

    /// <summary>
    /// Lazy: the source sequence is read each time the result is enumerated.
    /// </summary>
    private static IEnumerable<LoadoutConfigEntity> ToConfigEntities(Guid loadoutId, IEnumerable<LoadoutsConfig> configs)
    {
        return configs.Select(c => new LoadoutConfigEntity
        {
            LoadoutId = loadoutId,
            ConfigType = c.ConfigType,
            ConfigMetadata = c.ConfigMetadata,
            ConfigId = c.ConfigId
        });
    }

    /// <summary>
    /// Upserts each preset by metadata, type and game ID list compared in order, so IDs [a, b] and
    /// [b, a] give separate entries. After all presets are stored, the full list is sent to the
    /// frontend while the lock is still held.
    /// </summary>
    public void CachePresets(PresetListV1 presetList, string appName, string createPresetPath, bool skipCreateFromPreset)
    {
        using var _ = _cachedPresetsLock.EnterScope();
        foreach (var preset in presetList.Presets)
        {
            var cachedPreset = new CachedPreset
            {
                Preset = preset,
                App = appName,
                CreatePath = createPresetPath,
                SkipCreateFromPreset = skipCreateFromPreset
            };

            var existingIndex = _cachedPresets.FindIndex(c =>
                preset.PresetMetadata == c.Preset.PresetMetadata &&
                preset.PresetType == c.Preset.PresetType &&
                preset.GameIds.SequenceEqual(c.Preset.GameIds)
            );
            if (existingIndex >= 0)
            {
                _cachedPresets[existingIndex] = cachedPreset;
            }
            else
            {
                _cachedPresets.Add(cachedPreset);
            }
        }

        _eventManagerService.SendMessage(LoadoutsPresetsUpdatedV1Message.Build(GetCachedPresets()), ConnectionGroup.Frontend);
    }

    /// <summary>
    /// Returns a new list of the cached preset objects, built under the lock.
    /// </summary>
    public PresetListV1 GetCachedPresets()
    {
        using var _ = _cachedPresetsLock.EnterScope();
        return new PresetListV1
        {
            Presets = _cachedPresets.Select(p => p.Preset).ToList()
        };
    }

    public bool IsAutoApplyEngineKeyboardPresetsOn()
    {
        return _applicationSettingsService.GetBool(AutoApplyQuicksetPresetsKey);
    }

    public bool IsAutoApplyEngineMousePresetsOn()
    {
        return _applicationSettingsService.GetBool(AutoApplyQuicksetMousePresetsKey);
    }

    public bool IsAutoApplySonarPresetsOn()
    {
        return _applicationSettingsService.GetBool(AutoApplyQuicksetSonarPresetsKey);
    }

    /// <summary>
    /// Returns a map from (preset type, preset metadata, game) to the config ID placed in the
    /// loadout. It returns empty at once if every auto-apply setting is off, and saves the loadout
    /// only if at least one preset was applied.
    /// </summary>
    private Dictionary<GamePresetIdentifier, string> ApplyPresetsForGame(Loadout loadout, string gameUid)
    {
        using var _ = _cachedPresetsLock.EnterScope();

        var autoApplyEngineKeyboard = IsAutoApplyEngineKeyboardPresetsOn();
        var autoApplyEngineMouse = IsAutoApplyEngineMousePresetsOn();
        var autoApplySonar = IsAutoApplySonarPresetsOn();

        if (!autoApplyEngineKeyboard && !autoApplyEngineMouse && !autoApplySonar)
        {
            return new Dictionary<GamePresetIdentifier, string>();
        }

        var appliedPresets = new Dictionary<GamePresetIdentifier, string>();
        // Indexed loop because ApplyPresetToConfig replaces the entry at the index in place.
        for (var i = 0; i < loadout.Configs.Count; i++)
        {
            ApplyPresetToConfig(loadout, i, gameUid, appliedPresets, autoApplyEngineKeyboard, autoApplyEngineMouse, autoApplySonar);
        }

        if (appliedPresets.Count > 0)
        {
            var loadoutId = Guid.Parse(loadout.Id);
            _loadoutsRepository.UpdateLoadoutConfigs(loadoutId, ToConfigEntities(loadoutId, loadout.Configs));
        }

        return appliedPresets;
    }

    /// <summary>
    /// Engine keyboard configs need the keyboard setting and engine mouse configs the mouse
    /// setting; other engine configs are always eligible here. Sonar needs its setting, prism never
    /// gets presets, and any other type throws, which stops ApplyPresetsForGame before anything is
    /// saved.
    /// </summary>
    private void ApplyPresetToConfig(
        Loadout loadout,
        int index,
        string gameUid,
        Dictionary<GamePresetIdentifier, string> appliedPresets,
        bool autoApplyEngineKeyboard,
        bool autoApplyEngineMouse,
        bool autoApplySonar)
    {
        var config = loadout.Configs[index];
        switch (config.ConfigType)
        {
            case "engine":
                if (LoadoutsDeviceFamilies.IsKeyboardsFamily(config.ConfigMetadata) && !autoApplyEngineKeyboard)
                {
                    return;
                }
                break;
            case "sonar":
                if (!autoApplySonar)
                {
                    return;
                }
                TryApplyCachedPreset(loadout, index, config, gameUid, appliedPresets);
                return;
            case "prism":
                return;
            default:
                throw new InvalidOperationException("Unknown ConfigType " + config.ConfigType + " found in applyPresetsForGame, need to add a controlling setting");
        }

        // Only engine configs reach this check, since sonar returns above.
        if (LoadoutsDeviceFamilies.IsMiceFamily(config.ConfigMetadata) && !autoApplyEngineMouse)
        {
            return;
        }

        TryApplyCachedPreset(loadout, index, config, gameUid, appliedPresets);
    }

    /// <summary>
    /// The first cached preset whose type, metadata and game list match wins. A preset identifier
    /// already in appliedPresets is skipped, so the same preset is not applied to two configs. If
    /// creating a config from a preset fails, the next cached preset is tried.
    /// </summary>
    private void TryApplyCachedPreset(Loadout loadout, int index, LoadoutsConfig config, string gameUid, Dictionary<GamePresetIdentifier, string> appliedPresets)
    {
        using var _ = _cachedPresetsLock.EnterScope();
        foreach (var cachedPreset in _cachedPresets)
        {
            var presetIdentifier = new GamePresetIdentifier(
                cachedPreset.Preset.PresetType,
                cachedPreset.Preset.PresetMetadata,
                gameUid);

            if (appliedPresets.ContainsKey(presetIdentifier))
            {
                continue;
            }

            if (config.ConfigMetadata == cachedPreset.Preset.PresetMetadata
                && config.ConfigType == cachedPreset.Preset.PresetType
                && cachedPreset.Preset.GameIds.Contains(gameUid))
            {
                var configId = cachedPreset.Preset.Id;
                // Presets flagged to skip creation use the preset's own ID as the config ID; the
                // others get a new config from the owning app, blocking until it replies.
                if (!cachedPreset.SkipCreateFromPreset)
                {
                    try
                    {
                        configId = CreateConfigFromLoadoutPresetAsync(cachedPreset, loadout.Id).GetAwaiter().GetResult();
                    }
                    catch (Exception exception)
                    {
                        _logger.Error($"err reading response after creating config for preset {cachedPreset.Preset.Id}: {exception}");
                        continue;
                    }
                }

                loadout.Configs[index] = new LoadoutsConfig
                {
                    ConfigId = configId,
                    ConfigMetadata = cachedPreset.Preset.PresetMetadata,
                    ConfigType = cachedPreset.Preset.PresetType
                };
                // Recorded so DuplicateEngineConfigsForNewProfile skips this config ID.
                appliedPresets[presetIdentifier] = configId;
                break;
            }
        }
    }

    /// <summary>
    /// Resolves the HTTP client by the preset's app name and posts the loadout ID to CreatePath
    /// with ":id" replaced by the preset ID. A non-success status throws; a null body or ConfigId
    /// returns an empty string.
    /// </summary>
    private async Task<string> CreateConfigFromLoadoutPresetAsync(CachedPreset cachedPreset, string loadoutId)
    {
        var httpClient = _httpClientRepository.Resolve(cachedPreset.App)
                         ?? throw new InvalidOperationException($"{cachedPreset.App} http client is not registered");

        var endpoint = new Uri(cachedPreset.CreatePath.Replace(":id", cachedPreset.Preset.Id), UriKind.Relative);
        var payload = new CreateFromPresetPayloadV2(loadoutId);

        using var response = await httpClient.PostAsync(endpoint, JsonContent.Create(payload))
                                      .ConfigureAwait(false);

        response.EnsureSuccessStatusCode();

        var result = await response.Content.ReadFromJsonAsync<LoadoutsCreateConfigResponseV2>()
                                   .ConfigureAwait(false);
        return result?.ConfigId ?? string.Empty;
    }

    /// <summary>
    /// Returns the existing loadout ID if the game already has one. Otherwise it creates a uniquely
    /// named loadout with defaults, applies presets, duplicates the remaining engine configs and
    /// then binds the game. Duplication errors propagate with the unbound loadout left in place.
    /// </summary>
    public string AddNewGameLoadout(string uid, string name)
    {
        if (!IsLegacyMode() && !IsProfilesEnabled())
        {
            throw new LoadoutsProfilesDisabledException();
        }

        var existingLoadout = _loadoutsRepository.GetLoadoutForGame(uid);
        if (existingLoadout is not null)
        {
            return existingLoadout.Id.ToString();
        }

        var newLoadout = AddNewLoadout(name);
        var appliedPresets = ApplyPresetsForGame(newLoadout, uid);
        DuplicateEngineConfigsForNewProfileByLoadoutId(Guid.Parse(newLoadout.Id), appliedPresets);

        var loadoutId = Guid.Parse(newLoadout.Id);
        try
        {
            _loadoutsRepository.UpdateLoadoutBindings(loadoutId, [new LoadoutBindingEntity
            {
                LoadoutId = loadoutId,
                BindingType = "game",
                BindingValue = uid
            }]);
        }
        catch (LoadoutBindingConflictException)
        {
            // A conflict means another loadout got bound to this game meanwhile, so the new one is
            // removed and the existing ID is returned.
            _loadoutsRepository.DeleteLoadout(loadoutId);
            return _loadoutsRepository.GetLoadoutForGame(uid)?.Id.ToString()
                   ?? throw new InvalidOperationException($"could not add loadout binding for game '{uid}' but also could not find existing loadout bound to it");
        }

        // Analytics are skipped in legacy mode.
        if (!IsLegacyMode() && IsProfilesEnabled())
        {
            var profileCount = _loadoutsRepository.GetLoadoutsCount();
            _analyticsService.Track(new QuickSetProfileAddedEvent(
                                        newLoadout.Name,
                                        "Game",
                                        profileCount,
                                        _numGames));
        }

        NotifyLoadoutModified(newLoadout.Id);

        return newLoadout.Id;
    }

    /// <summary>
    /// Binds before duplicating, so a binding conflict deletes the new loadout before any engine
    /// requests are made. Unlike the game path, duplication failures are wrapped in
    /// InvalidOperationException and leave the bound loadout behind.
    /// </summary>
    public string AddNewCustomLoadout(string name, string binding)
    {
        if (!IsLegacyMode() && !IsProfilesEnabled())
        {
            throw new LoadoutsProfilesDisabledException();
        }

        var loadout = AddNewLoadout(name);

        var loadoutId = Guid.Parse(loadout.Id);
        try
        {
            _loadoutsRepository.UpdateLoadoutBindings(loadoutId, [new LoadoutBindingEntity
            {
                LoadoutId = loadoutId,
                BindingType = "custom",
                BindingValue = binding
            }]);
        }
        catch (LoadoutBindingConflictException)
        {
            _loadoutsRepository.DeleteLoadout(loadoutId);

            var existingLoadoutId = _loadoutsRepository.GetLoadoutForCustomBinding(binding)?.Id
                                    ?? throw new InvalidOperationException($"could not add loadout binding for custom profile '{name}' but also could not find existing loadout bound to it");
            return existingLoadoutId.ToString();
        }

        try
        {
            DuplicateEngineConfigsForNewProfileByLoadoutId(loadoutId, new Dictionary<GamePresetIdentifier, string>());
        }
        catch (Exception e)
        {
            throw new InvalidOperationException($"could not duplicate engine configs into custom profile '{name}': {e.Message}", e);
        }

        if (!IsLegacyMode() && IsProfilesEnabled())
        {
            var customProfileCount = _loadoutsRepository.GetCustomLoadoutsCount();
            _analyticsService.Track(new QuickSetCustomProfileAddedEvent(
                                        loadout.Name,
                                        "Custom",
                                        customProfileCount));
        }

        NotifyLoadoutModified(loadout.Id);

        return loadout.Id;
    }

    /// <summary>
    /// In legacy mode or with profiles off, only the cache changes, and false is returned. With
    /// profiles on, the config goes to the active loadout (honouring replace), is added to the
    /// default loadout only if missing there, and is always upserted into the cache.
    /// </summary>
    public bool AddConfigToActiveLoadout(LoadoutsConfig config, bool replace)
    {
        if (IsLegacyMode())
        {
            AddOrUpdateDefaultConfig(config, true);
            NotifyLoadoutModified("virtualLoadout");
            return false;
        }

        if (!IsProfilesEnabled())
        {
            AddOrUpdateDefaultConfig(config, true);
            NotifyLoadoutModified("virtualLoadout");
            return false;
        }

        // Taken only on the profiles path, so it also orders this against default loadout
        // creation.
        using var _ = _defaultLoadoutInitLock.EnterScope();

        var loadoutEntity = _loadoutsRepository.GetActiveLoadout();
        if (loadoutEntity is null)
        {
            // No active loadout: the cache still learns the config, but no message is sent.
            AddOrUpdateDefaultConfig(config, true);
            return false;
        }

        // update active loadout
        var activeLoadout = ToLoadout(loadoutEntity);
        var added = AddConfigToLoadout(activeLoadout, config, replace);

        // also update default loadout
        var defaultLoadout = GetDefaultLoadout();
        if (defaultLoadout is not null && defaultLoadout.Id != activeLoadout.Id)
        {
            // Never replaces an existing default config; only a missing pair is added.
            AddConfigToLoadout(defaultLoadout, config, false);
        }

        // also update cached defaults
        AddOrUpdateDefaultConfig(config, true);

        if (added)
        {
            NotifyLoadoutModified(activeLoadout.Id);
        }

        // The result reflects only the active loadout, not the default or cache updates.
        return added;
    }

    /// <summary>
    /// Returns false only when the pair exists and replace is false; otherwise it changes
    /// loadout.Configs in place, saves it and tells the frontend.
    /// </summary>
    private bool AddConfigToLoadout(Loadout loadout, LoadoutsConfig config, bool replace)
    {
        var index = loadout.Configs.FindIndex(c => c.ConfigType == config.ConfigType && c.ConfigMetadata == config.ConfigMetadata);
        if (index >= 0)
        {
            if (!replace)
            {
                return false;
            }

            loadout.Configs[index] = config;
        }
        else
        {
            loadout.Configs.Add(config);
        }

        var loadoutId = Guid.Parse(loadout.Id);
        _loadoutsRepository.UpdateLoadoutConfigs(loadoutId, ToConfigEntities(loadoutId, loadout.Configs));

        _eventManagerService.SendMessage(LoadoutsLoadoutModifiedV1Message.Build(loadout), ConnectionGroup.Frontend);

        return true;
    }

    /// <summary>
    /// With profiles off outside legacy mode, only the virtual loadout may be set. Otherwise a GUID
    /// ID is saved, a modified message is sent even for a non-GUID ID, and the active loadout's
    /// configs are also pushed to devices and merged into the cache.
    /// </summary>
    public void SetConfigsForLoadout(string loadoutId, IReadOnlyList<LoadoutsConfig> configs)
    {
        if (!IsProfilesEnabled() && !IsLegacyMode())
        {
            UpdateCacheAndDeployConfigs(loadoutId, configs);
            return;
        }

        if (Guid.TryParse(loadoutId, out var loadoutGuid))
        {
            _loadoutsRepository.UpdateLoadoutConfigs(loadoutGuid, ToConfigEntities(loadoutGuid, configs));
        }

        NotifyLoadoutModified(loadoutId);

        var activeLoadoutId = _loadoutsRepository.GetActiveLoadoutId();
        if (activeLoadoutId?.ToString() == loadoutId)
        {
            NotifyLoadoutChangeWithIdLookup(configs, loadoutId, saveToFlash: true);
            AddOrUpdateCachedConfigs(configs);
        }
    }

    /// <summary>
    /// Rejects real loadout IDs, since they are not used while profiles are off; the virtual
    /// loadout is the cache itself.
    /// </summary>
    private void UpdateCacheAndDeployConfigs(string loadoutId, IReadOnlyList<LoadoutsConfig> configs)
    {
        if (loadoutId != "virtualLoadout")
        {
            throw new InvalidOperationException($"Attempted to update real loadouts profile {loadoutId} when profiles are disabled");
        }

        AddOrUpdateCachedConfigs(configs);
        NotifyLoadoutChangeWithIdLookup(configs, loadoutId, saveToFlash: true);

        NotifyLoadoutModified(loadoutId);
    }

    private void AddOrUpdateCachedConfigs(IEnumerable<LoadoutsConfig> configs)
    {
        foreach (var config in configs)
        {
            AddOrUpdateDefaultConfig(config, true);
        }
    }

    /// <summary>
    /// Looks up name and type for the message; the virtual ID gives "Virtual" with an empty name,
    /// and an unknown or unparsable ID gives "Unknown" with an empty name.
    /// </summary>
    private void NotifyLoadoutChangeWithIdLookup(IReadOnlyList<LoadoutsConfig> configs, string loadoutId, bool saveToFlash)
    {
        var profileName = string.Empty;
        var analyticsProfileType = "Unknown";

        if (loadoutId == "virtualLoadout")
        {
            analyticsProfileType = "Virtual";
        }
        else if (Guid.TryParse(loadoutId, out var guid))
        {
            var entity = _loadoutsRepository.GetLoadout(guid);
            if (entity is not null)
            {
                profileName = entity.Name;
                analyticsProfileType = GetAnalyticsProfileType(ToLoadout(entity));
            }
        }

        NotifyLoadoutChange(configs, profileName, analyticsProfileType, saveToFlash: saveToFlash);
    }

    /// <summary>
    /// Retries with a numbered suffix on each name conflict. Example: with "Game" and "Game (2)"
    /// taken, the tries are "Game", "Game (2)", then "Game (3)". Other repository exceptions
    /// propagate.
    /// </summary>
    private Loadout AddNewLoadout(string name)
    {
        var loadoutName = name;
        var duplicateNameIndex = 1;
        Guid loadoutId;
        while (true)
        {
            try
            {
                loadoutId = _loadoutsRepository.CreateLoadout(loadoutName);
                break;
            }
            catch (LoadoutNameConflictException)
            {
                duplicateNameIndex++;
                loadoutName = $"{name} ({duplicateNameIndex})";
            }
        }

        var loadout = ToLoadout(_loadoutsRepository.GetLoadout(loadoutId) ?? throw new InvalidOperationException($"could not find loadout '{name}' after attempting to add it"));

        // The return value is not needed here; default configs are copied in when profiles are on.
        AssignDefaultConfigsToLoadout(loadout);

        return loadout;
    }

    /// <summary>
    /// Unknown device IDs are ignored; a family other than keyboards or mice throws. The key is
    /// written as "true" only if missing, unparsable or false, and only then is the frontend
    /// notified.
    /// </summary>
    public void SetDeviceFamilyEligible(string deviceId)
    {
        var deviceFamily = LoadoutsDeviceFamilies.GetLoadoutsDevicesFamily().FirstOrDefault(d => d.Id == deviceId);
        if (deviceFamily == null)
        {
            return;
        }

        var key = deviceFamily.DeviceFamily switch
        {
            DeviceFamily.Keyboards => KeyboardEligibleKey,
            DeviceFamily.Mice => MouseEligibleKey,
            _ => throw new InvalidOperationException("unknown device family")
        };

        var untypedValue = _appKeyStoreService.GetByAppAndKey(Constants.AppKeyStoreKeys.GG, key);
        if (untypedValue == null || !bool.TryParse(untypedValue.Value, out var value) || !value)
        {
            var updatedKey = _appKeyStoreService.CreateOrUpdate(Constants.AppKeyStoreKeys.GG, key, "true").Item1;
            _eventManagerService.SendMessage(AppKeyStoreChangedMessage.Build(updatedKey), ConnectionGroup.Frontend);
        }
    }

    /// <summary>
    /// Active reports the eligibility setting directly, the inverse of IsLegacyMode.
    /// </summary>
    public LoadoutStatusV1 GetStatusV1()
    {
        return new LoadoutStatusV1
        {
            Active = _applicationSettingsService.GetBool(LoadoutsEligibleKey),
            ProfilesEnabled = IsProfilesEnabled()
        };
    }

    /// <summary>
    /// The setting is always written, but the status message is sent only on a false-to-true
    /// change.
    /// </summary>
    public void SetEligible()
    {
        var wasActive = _applicationSettingsService.GetBool(LoadoutsEligibleKey);
        _applicationSettingsService.Set(LoadoutsEligibleKey, true);
        if (!wasActive)
        {
            SendStatusChangeV1Message();
        }
    }

    private void SendStatusChangeV1Message()
    {
        _eventManagerService.SendMessage(LoadoutsStatusChangeV1Message.Build(GetStatusV1()), ConnectionGroup.All);
    }

    /// <summary>
    /// Unlike most mutators, legacy mode does not bypass the profiles check here. A non-GUID ID
    /// skips saving but still sends a modified message.
    /// </summary>
    public void SetBindingsForLoadout(string loadoutId, IReadOnlyList<LoadoutBinding> bindings)
    {
        if (!IsProfilesEnabled())
        {
            throw new LoadoutsProfilesDisabledException();
        }

        if (Guid.TryParse(loadoutId, out var loadoutGuid))
        {
            _loadoutsRepository.UpdateLoadoutBindings(loadoutGuid, ToBindingEntities(loadoutGuid, bindings));
        }

        NotifyLoadoutModified(loadoutId);
    }

    private static IEnumerable<LoadoutBindingEntity> ToBindingEntities(Guid loadoutId, IEnumerable<LoadoutBinding> bindings)
    {
        return bindings.Select(b => new LoadoutBindingEntity
        {
            LoadoutId = loadoutId,
            BindingType = b.BindingType,
            BindingValue = b.BindingValue
        });
    }

    public IReadOnlyList<LoadoutsDeviceFamily> GetDevicesFamily()
    {
        return LoadoutsDeviceFamilies.GetLoadoutsDevicesFamily();
    }

    /// <summary>
    /// Guid.Parse throws on a non-GUID ID; the result is re-read and is null if the loadout no
    /// longer exists.
    /// </summary>
    public Loadout? UpdateLoadoutName(string loadoutId, string newName)
    {
        _loadoutsRepository.UpdateLoadoutName(Guid.Parse(loadoutId), newName);
        NotifyLoadoutModified(loadoutId);
        return GetLoadout(loadoutId);
    }

    /// <summary>
    /// Outside legacy mode it refuses the default loadout, switches away first if this loadout is
    /// active and tells the service group which engine configs are now unused. In every mode it
    /// then deletes, resets the bound shortcut, tracks analytics and announces the change. In
    /// legacy mode analytics carry an empty name and "Unknown".
    /// </summary>
    public void DeleteLoadout(string loadoutId)
    {
        var loadoutGuid = Guid.Parse(loadoutId);

        var loadoutName = string.Empty;
        var analyticsProfileType = "Unknown";
        if (!IsLegacyMode())
        {
            if (!IsProfilesEnabled())
            {
                throw new LoadoutsProfilesDisabledException();
            }

            var loadoutEntity = _loadoutsRepository.GetLoadout(loadoutGuid);
            if (loadoutEntity == null)
            {
                throw new InvalidOperationException($"could not find loadout with ID '{loadoutId}' when attempting to delete it");
            }

            loadoutName = loadoutEntity.Name;
            analyticsProfileType = GetAnalyticsProfileType(ToLoadout(loadoutEntity));

            var defaultLoadout = GetDefaultLoadout() ?? throw new InvalidOperationException("cannot find default loadout");
            if (loadoutId == defaultLoadout.Id)
            {
                throw new InvalidOperationException("cannot delete default non game loadout: " + loadoutId);
            }

            // Profiles are on here, so this is the repository's active loadout unless none exists,
            // in which case the virtual ID never matches.
            if (GetActiveLoadout().Id == loadoutId)
            {
                try
                {
                    ManualDeployLoadout(Guid.Parse(defaultLoadout.Id));
                }
                catch (Exception e)
                {
                    throw new InvalidOperationException("error deploying default loadout before delete: " + e.Message, e);
                }
            }

            // Any HTTP failure throws here, before the repository delete, so the loadout is kept.
            var autoCreatedConfigIdsToRemove = GetUnsharedDeletableEngineConfigIds(loadoutGuid);
            NotifyEngineConfigRemovalIfAutoCreated(autoCreatedConfigIdsToRemove);
        }

        // Read before DeleteLoadout so the slot is still known for ResetShortcutForLoadout.
        var shortcutIndex = _loadoutsRepository.GetShortcutForLoadout(loadoutGuid);

        //now delete
        _loadoutsRepository.DeleteLoadout(loadoutGuid);
        // A slot outside 1 to 5 matches no shortcut ID, so nothing is reset.
        ResetShortcutForLoadout(shortcutIndex);
        if (!IsLegacyMode())
        {
            var profileCount = _loadoutsRepository.GetLoadoutsCount();
            _analyticsService.Track(new QuickSetProfileDeletedEvent(
                                        loadoutName,
                                        analyticsProfileType,
                                        profileCount,
                                        _numGames));
        }

        NotifyLoadoutModified(loadoutId);
    }

    /// <summary>
    /// The repository returns the IDs of loadouts it changed; if none changed, the frontend is only
    /// asked to refresh its config list.
    /// </summary>
    public void DeleteConfigFromAllLoadouts(LoadoutsConfig config)
    {
        var modifiedLoadoutIds = _loadoutsRepository
            .DeleteConfigFromAllLoadouts(config.ConfigType, config.ConfigMetadata, config.ConfigId)
            .Select(id => id.ToString())
            .ToArray();

        if (modifiedLoadoutIds.Length > 0)
        {
            NotifyLoadoutModified(modifiedLoadoutIds);
        }
        else
        {
            _eventManagerService.SendMessage(LoadoutsRefreshConfigListMessage.Build(), ConnectionGroup.Frontend);
        }
    }

    /// <summary>
    /// Removes the first matching cache entry. The virtual loadout change is announced in legacy
    /// mode or with profiles on, but not when eligible with profiles off.
    /// </summary>
    public void RemoveDefaultConfig(string configType, string configMetadata)
    {
        using var _ = _cachedConfigsLock.EnterScope();
        var index = _cachedConfigs.FindIndex(c => c.ConfigType == configType && c.ConfigMetadata == configMetadata);
        if (index >= 0)
        {
            _cachedConfigs.RemoveAt(index);
        }

        if (IsLegacyMode() || IsProfilesEnabled())
        {
            NotifyLoadoutModified("virtualLoadout");
        }
    }

    /// <summary>
    /// Removes every cached config of the type, with the same notification rule as
    /// RemoveDefaultConfig.
    /// </summary>
    public void RemoveDefaultConfigsOfType(string configType)
    {
        using var _ = _cachedConfigsLock.EnterScope();
        _cachedConfigs.RemoveAll(c => c.ConfigType == configType);

        if (IsLegacyMode() || IsProfilesEnabled())
        {
            NotifyLoadoutModified("virtualLoadout");
        }
    }

    /// <summary>
    /// Slots with no loadout get an empty string ID.
    /// </summary>
    public IReadOnlyList<LoadoutShortcutMapping> GetShortcutMappings()
    {
        List<LoadoutShortcutMapping> mappings = [];
        mappings.AddRange(
            _loadoutsRepository.GetShortcutMappings()
                .Select(s =>
                    new LoadoutShortcutMapping
                    {
                        ShortcutIndex = s.ShortcutIndex,
                        LoadoutId = s.LoadoutId?.ToString() ?? string.Empty
                    }));

        return mappings.AsReadOnly();
    }

    /// <summary>
    /// GetLoadout returns null for a non-GUID or unknown ID, so both cases throw
    /// InvalidOperationException.
    /// </summary>
    public void UpdateShortcutMapping(int shortcutIndex, string loadoutId)
    {
        var loadout = GetLoadout(loadoutId) ?? throw new InvalidOperationException($"update shortcut: loadout {loadoutId} does not exist");
        _loadoutsRepository.UpdateShortcutMapping(shortcutIndex, Guid.Parse(loadout.Id));
    }

    /// <summary>
    /// Mapping a slot to null clears it.
    /// </summary>
    public void RemoveShortcutMapping(int shortcutIndex)
    {
        _loadoutsRepository.UpdateShortcutMapping(shortcutIndex, null);
    }

    /// <summary>
    /// The flag is set first because default creation returns early while profiles are off. Cached
    /// configs missing from the default are then saved into it. The last manual loadout is deployed
    /// through DeployLoadout directly, so it is deployed even if already active, without asking
    /// devices to save to flash.
    /// </summary>
    public void EnableProfiles()
    {
        if (IsProfilesEnabled())
        {
            return;
        }

        _applicationSettingsService.Set(QuicksetProfilesEnabledKey, true);
        _analyticsService.Track(new SettingChangedEvent(QuicksetProfilesEnabledKey, false, true));

        CreateDefaultLoadoutIfNoneExists();
        try
        {
            AddMissingConfigsToDefaultLoadout();
        }
        catch (Exception e)
        {
            _logger.Error($"error adding missing configs to default loadout: {e}");
        }

        // A freshly created default was just deployed manually, so normally there is a candidate
        // here.
        var loadout = GetLastManuallyDeployedLoadout() ?? throw new InvalidOperationException("No last manually deployed profile found when enabling profiles");

        var deployedLoadout = DeployLoadout(loadout, "manual");
        var profileType = GetAnalyticsProfileType(deployedLoadout);
        if (!IsLegacyMode())
        {
            _analyticsService.Track(new QuickSetProfileSwitchedEvent(
                                        loadout.Name,
                                        "manual",
                                        profileType,
                                        "",
                                        "",
                                        ScannerType.None));
        }

        NotifyLoadoutChange(deployedLoadout.Configs, deployedLoadout.Name, profileType, saveToFlash: false);
        UpdateCachedConfigs(deployedLoadout.Configs);

        NotifyLoadoutModified(loadout.Id);
        SendStatusChangeV1Message();
    }

    /// <summary>
    /// Only flips the flag and reports it; loadouts and the cache are left untouched.
    /// </summary>
    public void DisableProfiles()
    {
        if (!IsProfilesEnabled())
        {
            return;
        }

        _applicationSettingsService.Set(QuicksetProfilesEnabledKey, false);
        _analyticsService.Track(new SettingChangedEvent(QuicksetProfilesEnabledKey, true, false));
        SendStatusChangeV1Message();
    }

    /// <summary>
    /// Adds cached configs whose pair the default loadout lacks; existing pairs keep the default's
    /// own config IDs. Throws if no default exists.
    /// </summary>
    private void AddMissingConfigsToDefaultLoadout()
    {
        using var _ = _cachedConfigsLock.EnterScope();

        var defaultLoadout = GetDefaultLoadout() ?? throw new InvalidOperationException("cannot find default loadout");
        var defaultLoadoutGuid = Guid.Parse(defaultLoadout.Id);

        var configsToAdd = _cachedConfigs
            .Where(cachedConfig => !defaultLoadout.Configs.Any(c => c.ConfigType == cachedConfig.ConfigType && c.ConfigMetadata == cachedConfig.ConfigMetadata))
            .ToList();

        if (configsToAdd.Count > 0)
        {
            _loadoutsRepository.UpdateLoadoutConfigs(defaultLoadoutGuid, ToConfigEntities(defaultLoadoutGuid, defaultLoadout.Configs.Concat(configsToAdd)));
        }
    }

    /// <summary>
    /// Asks the engine which configs were created for this loadout and drops any still used by
    /// another loadout's engine config. Example: engine returns [c1, c2] and another loadout uses
    /// c2, so only c1 is returned. A null payload gives an empty list.
    /// </summary>
    private List<string> GetUnsharedDeletableEngineConfigIds(Guid loadoutId)
    {
        //Ask Engine for a list of engine config ids that were create for this loadout
        var loadoutIdString = loadoutId.ToString();
        var allLoadouts = _loadoutsRepository.GetAllLoadouts().Select(ToLoadout).ToList();

        var httpClient = _httpClientRepository.Resolve(Constants.SubApps.ENGINE)
                         ?? throw new InvalidOperationException("engine http client is not registered");

        var endpoint = new Uri(
            EngineRoutes.LoadoutsConfigsCreatedFromProfileUri(loadoutIdString),
            UriKind.Relative);

        using var response = httpClient.GetAsync(endpoint).GetAwaiter().GetResult();
        response.EnsureSuccessStatusCode();

        var payload = response.Content
            .ReadFromJsonAsync<LoadoutsDeletableConfigIdsResponseV1>()
            .GetAwaiter()
            .GetResult();

        //Check the list of config ids and don't return them if:
        //A) They are referenced by another loadout
        var autoCreatedConfigIdsToRemove = new List<string>();
        var configIdsFromEndpoint = payload?.ConfigIds ?? [];
        foreach (var configId in configIdsFromEndpoint)
        {
            var isUsedByAnotherLoadout = allLoadouts.Any(other =>
                other.Id != loadoutIdString
                && other.Configs.Any(c => c.ConfigType == "engine"
                                          && c.ConfigId == configId));

            if (!isUsedByAnotherLoadout)
            {
                autoCreatedConfigIdsToRemove.Add(configId);
            }
        }

        return autoCreatedConfigIdsToRemove;
    }

    /// <summary>
    /// Finds every shortcut ID mapped to the slot and resets it.
    /// </summary>
    private void ResetShortcutForLoadout(int shortcutIndex)
    {
        var shortcutIdsToReset = s_shortcutIndexByShortcutId
            .Where(p => p.Value == shortcutIndex)
            .Select(p => p.Key);
        foreach (var shortcutId in shortcutIdsToReset)
        {
            ResetShortcut(shortcutId);
        }
    }

    private void ResetShortcut(int shortcutId)
    {
        // A failed reset throws, which propagates out of DeleteLoadout after the repository delete
        // and skips its analytics and notification.
        if (!_keyboardShortcutsService.ResetById(shortcutId))
        {
            throw new InvalidOperationException($"failed to reset shortcut {shortcutId}");
        }
    }

    /// <summary>
    /// Sent only to the service group, and only when there are config IDs.
    /// </summary>
    private void NotifyEngineConfigRemovalIfAutoCreated(List<string> configIds)
    {
        if (configIds.Count == 0)
        {
            return;
        }

        _eventManagerService.SendMessage(LoadoutsAutoCreatedConfigRemovalV1Message.Build(configIds), ConnectionGroup.Service);
    }

    /// <summary>
    /// When a sub-app reports ready, the active loadout's configs, with missing defaults merged in,
    /// are re-sent without saving to flash.
    /// </summary>
    private void SubAppReadyHandler()
    {
        if (IsLegacyMode() || !IsProfilesEnabled())
        {
            return;
        }

        var activeLoadoutEntity = _loadoutsRepository.GetActiveLoadout();
        if (activeLoadoutEntity is null)
        {
            return;
        }

        var loadout = ToLoadout(activeLoadoutEntity);
        AssignDefaultConfigsToLoadout(loadout);
        NotifyLoadoutChange(loadout.Configs, loadout.Name, GetAnalyticsProfileType(loadout), saveToFlash: false);
    }

    private void ApplicationsScannedEventHandler(ApplicationsScannedMessage.ApplicationsScannedData? data)
    {
        if (data is null)
        {
            _logger.Error("Failed converting applications scanned data");
            return;
        }

        // The count includes every scanned application in the message.
        _numGames = data.Applications.Count;
    }

    private void KeyboardShortcutHandler(KeyboardShortcutMessage.KeyboardShortcutData? data)
    {
        if (data is null)
        {
            _logger.Error("error parsing shortcut payload");
            return;
        }

        // Shortcut IDs outside the map are not profile shortcuts and are ignored.
        if (!s_shortcutIndexByShortcutId.TryGetValue(data.ShortcutId, out var shortcutIndex))
        {
            return;
        }

        KeyboardShortcutWithIndex(shortcutIndex);
    }

    /// <summary>
    /// Ignored while profiles are off. Unbound slots are logged at debug level, and deploy errors
    /// are logged instead of thrown; deploying the active loadout is a silent no-op.
    /// </summary>
    private void KeyboardShortcutWithIndex(int shortcutIndex)
    {
        if (!IsProfilesEnabled())
        {
            return;
        }

        var loadout = _loadoutsRepository.GetLoadoutForShortcut(shortcutIndex);
        if (loadout is null)
        {
            _logger.Debug($"shortcut {shortcutIndex} not bound to a loadout");
            return;
        }

        try
        {
            ManualDeployLoadout(ToLoadout(loadout), "shortcut");
        }
        catch (Exception e)
        {
            _logger.Error($"error deploying shortcut loadout: {e}");
        }
    }

    private void SubAppActionDataHandler(SubAppActionsDataChangedMessage.SubAppActionsDataChangedData? data)
    {
        if (data is null)
        {
            _logger.Error("loadouts: Error decoding sub app action data payload");
            return;
        }

        // Actions not in the map are not profile shortcuts and are ignored.
        if (!s_shortcutIndexBySubAppActionId.TryGetValue(data.Id, out var shortcutIndex))
        {
            return;
        }

        KeyboardShortcutWithIndex(shortcutIndex);
    }

    /// <summary>
    /// A record so two identifiers with equal fields are equal, which lets it act as a dictionary
    /// key in ApplyPresetsForGame.
    /// </summary>
    private sealed record GamePresetIdentifier(string PresetType, string PresetMetadata, string GameUid);
}
