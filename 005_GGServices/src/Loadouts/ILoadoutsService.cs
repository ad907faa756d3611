/*
 * Declares the loadout operations the rest of the app calls. They work on Loadout models rather
 * than database entities and mostly take loadout ids as strings, though ManualDeployLoadout takes
 * a Guid. The operations cover setup (Initialize and a default loadout for a connected device),
 * mode and auto-apply queries, lookups, and manual and automatic deployment. They also cover
 * app-change notification, preset caching, editing of names, configs, bindings and shortcut
 * mappings, and turning profiles on or off.
 */
using GG.Models.Loadouts;

namespace GG.Services.Loadouts;

public interface ILoadoutsService
{
    void Initialize();

    void CreateDefaultLoadoutForConnectedDevice();

    bool IsLegacyMode();

    bool IsAutoDeployOn();

    bool IsProfilesEnabled();

    Loadout? GetLoadout(string loadoutId);

    Loadout? GetLoadoutForGame(string game);

    Loadout? GetLastManuallyDeployedLoadout();

    Loadout? GetDefaultLoadout();

    Loadout? GetActiveLoadout();

    List<Loadout> GetLoadouts(bool includeVirtualProfile);

    List<LoadoutWithBindingData> GetLoadoutsWithBindingData(bool includeVirtualProfile);

    void ManualDeployLoadout(Guid loadoutId);

    /// <summary>
    /// Called with the app change and configs alone, it is an app change with no profile that is
    /// not saved to flash, like NotifyAppChangeWithoutConfigs.
    /// </summary>
    void NotifyAppChange(AppChangeData appChange, IReadOnlyList<LoadoutsConfig>? loadoutConfigs,
        string profileName = "", string profileType = "Unknown", bool saveToFlash = false);

    void NotifyAppChangeWithoutConfigs(AppChangeData appChange);

    void AutoDeployLoadout(Loadout loadout, AppChangeData appChange);

    void CachePresets(PresetListV1 presetList, string appName, string createPresetPath, bool skipCreateFromPreset);

    PresetListV1 GetCachedPresets();

    bool IsAutoApplyEngineKeyboardPresetsOn();

    bool IsAutoApplyEngineMousePresetsOn();

    bool IsAutoApplySonarPresetsOn();

    string AddNewGameLoadout(string uid, string name);

    string AddNewCustomLoadout(string name, string binding);

    bool AddConfigToActiveLoadout(LoadoutsConfig config, bool replace);

    void SetConfigsForLoadout(string loadoutId, IReadOnlyList<LoadoutsConfig> configs);

    void SetDeviceFamilyEligible(string deviceId);

    LoadoutStatusV1 GetStatusV1();

    void SetEligible();

    void SetBindingsForLoadout(string loadoutId, IReadOnlyList<LoadoutBinding> bindings);

    IReadOnlyList<LoadoutsDeviceFamily> GetDevicesFamily();

    Loadout? UpdateLoadoutName(string loadoutId, string newName);

    void DeleteLoadout(string loadoutId);

    void DeleteConfigFromAllLoadouts(LoadoutsConfig config);

    void RemoveDefaultConfig(string configType, string configMetadata);

    void RemoveDefaultConfigsOfType(string configType);

    IReadOnlyList<LoadoutShortcutMapping> GetShortcutMappings();

    /// <summary>
    /// The mapping is set from a string loadout id, while RemoveShortcutMapping clears a slot by
    /// its index alone.
    /// </summary>
    void UpdateShortcutMapping(int shortcutIndex, string loadoutId);

    void RemoveShortcutMapping(int shortcutIndex);

    void EnableProfiles();

    void DisableProfiles();
}
