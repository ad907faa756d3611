/*
 * Declares storage of loadout entities keyed by Guid. CreateLoadout returns the new id. Lookups by
 * id, game, shortcut index or custom binding are nullable, as are the active and last manually
 * deployed ones. Configs and bindings are set per loadout as whole collections, and deploy times
 * are stamped apart from manual-deploy times. Shortcut mappings take an optional loadout id, and
 * removing a config from every loadout yields a sequence of Guids.
 */
using GG.Database.Entities;

namespace GG.Services.Loadouts
{
    public interface ILoadoutsRepository
    {
        Guid CreateLoadout(string name);

        void DeleteLoadout(Guid loadoutId);

        void UpdateLoadoutConfigs(Guid loadoutId, IEnumerable<LoadoutConfigEntity> configs);

        void UpdateLoadoutBindings(Guid loadoutId, IEnumerable<LoadoutBindingEntity> bindings);

        IEnumerable<LoadoutEntity> GetAllLoadouts();

        LoadoutEntity? GetLoadout(Guid loadoutId);

        LoadoutEntity? GetLoadoutForGame(string game);

        LoadoutEntity? GetLoadoutForShortcut(int shortcutIndex);

        LoadoutEntity? GetLoadoutForCustomBinding(string binding);

        LoadoutEntity? GetActiveLoadout();

        Guid? GetActiveLoadoutId();

        LoadoutEntity? GetLastManuallyDeployedLoadout();

        void UpdateLoadoutDeployTime(Guid loadoutId);

        void UpdateLoadoutDeployAndManualDeployTime(Guid loadoutId);

        void UpdateLoadoutName(Guid loadoutId, string newName);

        IEnumerable<Guid> DeleteConfigFromAllLoadouts(string configType, string configMetadata, string configId);

        int GetLoadoutsCount();

        int GetCustomLoadoutsCount();

        IEnumerable<LoadoutShortcutBindingEntity> GetShortcutMappings();

        void UpdateShortcutMapping(int shortcutIndex, Guid? loadoutId);

        int GetShortcutForLoadout(Guid loadoutId);
    }
}
