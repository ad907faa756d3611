/*
 * Stores and queries loadouts, their configs, their game and custom bindings, their shortcut slot
 * assignments and their deploy times through Entity Framework Core. Each public method opens its
 * own context scope with a serializable transaction and gets the context from it; the scope is
 * disposed when the method returns. Writes use ExecuteUpdate/ExecuteDelete for bulk changes and
 * tracked Add/Find edits that SaveChanges persists. SQLite constraint violations are rethrown as
 * name or binding conflict exceptions. Reads that return whole loadouts go through
 * LoadoutsWithDetails, so configs and bindings are always loaded with them.
 */
using EntityFramework.DbContextScope.Interfaces;
using GG.Database;
using GG.Database.Entities;
using GG.Models.Exceptions;
using Microsoft.EntityFrameworkCore;

namespace GG.Services.Loadouts
{
    public class LoadoutsRepository : ILoadoutsRepository
    {
        /// <summary>
        /// Creates a fresh scope per call, so no context or tracked entity is shared between calls.
        /// </summary>
        private readonly IDbContextScopeFactory _dbContextScopeFactory;
        /// <summary>
        /// Source of every deploy timestamp written here, so the clock can be replaced, for example
        /// in tests.
        /// </summary>
        private readonly TimeProvider _timeProvider;

        public LoadoutsRepository(IDbContextScopeFactory dbContextScopeFactory, TimeProvider timeProvider)
        {
            _dbContextScopeFactory = dbContextScopeFactory ?? throw new ArgumentNullException(nameof(dbContextScopeFactory));
            _timeProvider = timeProvider ?? throw new ArgumentNullException(nameof(timeProvider));
        }

        /// <summary>
        /// The Id is made here with Guid.NewGuid rather than by the database, so it can be returned
        /// as soon as SaveChanges succeeds.
        /// </summary>
        public Guid CreateLoadout(string name)
        {
            try
            {
                // The scope is declared inside the try, so a constraint violation thrown by
                // SaveChanges or by disposal is still caught below.
                using var scope = _dbContextScopeFactory.CreateWithTransaction(System.Data.IsolationLevel.Serializable);
                var dbContext = scope.DbContexts.Get<IGGDbContext>();

                var loadout = new LoadoutEntity
                {
                    Id = Guid.NewGuid(),
                    Name = name
                };
                dbContext.Loadouts.Add(loadout);

                scope.SaveChanges();
                return loadout.Id;
            }
            catch (Exception ex) when (DBUtilities.IsSqliteConstraintViolation(ex))
            {
                throw new LoadoutNameConflictException($"A loadout named '{name}' already exists.", ex);
            }
        }

        /// <summary>
        /// Deleting an unknown id is not an error: every statement below then matches zero rows.
        /// </summary>
        public void DeleteLoadout(Guid loadoutId)
        {
            using var scope = _dbContextScopeFactory.CreateWithTransaction(System.Data.IsolationLevel.Serializable);
            var dbContext = scope.DbContexts.Get<IGGDbContext>();

            // Unassign from stale mappings
            dbContext.LoadoutShortcutBindings.Where(s => s.LoadoutId == loadoutId)
                .ExecuteUpdate(s => s.SetProperty(x => x.LoadoutId, (Guid?)null));

            // Child config and binding rows are removed before the loadout row itself.
            dbContext.LoadoutConfigs.Where(c => c.LoadoutId == loadoutId).ExecuteDelete();
            dbContext.LoadoutBindings.Where(b => b.LoadoutId == loadoutId).ExecuteDelete();
            dbContext.Loadouts.Where(l => l.Id == loadoutId).ExecuteDelete();

            scope.SaveChanges();
        }

        /// <summary>
        /// Replaces the loadout's configs as a whole: passing an empty sequence leaves the loadout
        /// with no configs.
        /// </summary>
        public void UpdateLoadoutConfigs(Guid loadoutId, IEnumerable<LoadoutConfigEntity> configs)
        {
            using var scope = _dbContextScopeFactory.CreateWithTransaction(System.Data.IsolationLevel.Serializable);
            var dbContext = scope.DbContexts.Get<IGGDbContext>();

            // Delete existing configs for this loadout
            dbContext.LoadoutConfigs.Where(c => c.LoadoutId == loadoutId).ExecuteDelete();

            // Add new configs with the loadout ID
            dbContext.LoadoutConfigs.AddRange(configs.Select(c => new LoadoutConfigEntity
            {
                LoadoutId = loadoutId,
                ConfigType = c.ConfigType,
                ConfigMetadata = c.ConfigMetadata,
                ConfigId = c.ConfigId
            }));

            scope.SaveChanges();
        }

        /// <summary>
        /// Replaces all bindings the same way UpdateLoadoutConfigs replaces configs. If saving
        /// breaks a database constraint, for example because another loadout already holds the same
        /// type and value, it throws LoadoutBindingConflictException.
        /// </summary>
        public void UpdateLoadoutBindings(Guid loadoutId, IEnumerable<LoadoutBindingEntity> bindings)
        {
            try
            {
                using var scope = _dbContextScopeFactory.CreateWithTransaction(System.Data.IsolationLevel.Serializable);
                var dbContext = scope.DbContexts.Get<IGGDbContext>();

                // Delete existing bindings for this loadout
                dbContext.LoadoutBindings.Where(b => b.LoadoutId == loadoutId).ExecuteDelete();

                // Add new bindings with the loadout ID
                dbContext.LoadoutBindings.AddRange(bindings.Select(b => new LoadoutBindingEntity
                {
                    LoadoutId = loadoutId,
                    BindingType = b.BindingType,
                    BindingValue = b.BindingValue
                }));

                scope.SaveChanges();
            }
            catch (Exception ex) when (DBUtilities.IsSqliteConstraintViolation(ex))
            {
                throw new LoadoutBindingConflictException(
                    $"One or more bindings for loadout {loadoutId} are already used by another loadout.", ex);
            }
        }

        public IEnumerable<LoadoutEntity> GetAllLoadouts()
        {
            // All read-only queries use the same serializable read transaction as the writes.
            using var scope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(System.Data.IsolationLevel.Serializable);
            var dbContext = scope.DbContexts.Get<IGGDbContext>();

            // The rows are copied into a list while the scope is still open; a lazy query returned
            // from here would run after the context was disposed.
            var results = new List<LoadoutEntity>();
            results.AddRange(LoadoutsWithDetails(dbContext));
            return results.AsReadOnly();
        }

        public LoadoutEntity? GetLoadout(Guid loadoutId)
        {
            using var scope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(System.Data.IsolationLevel.Serializable);
            var dbContext = scope.DbContexts.Get<IGGDbContext>();

            // Returns null when no loadout has this id.
            return LoadoutsWithDetails(dbContext)
                .FirstOrDefault(l => l.Id == loadoutId);
        }

        public LoadoutEntity? GetLoadoutForGame(string game)
        {
            using var scope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(System.Data.IsolationLevel.Serializable);
            var dbContext = scope.DbContexts.Get<IGGDbContext>();

            // A loadout matches when it has a binding of type "game" whose value equals the
            // argument. There is no ordering, so if several loadouts matched, which one is
            // returned is not fixed.
            return LoadoutsWithDetails(dbContext)
                .FirstOrDefault(l => l.Bindings.Any(b => b.BindingType == "game" && b.BindingValue == game));
        }

        public LoadoutEntity? GetLoadoutForShortcut(int shortcutIndex)
        {
            using var scope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(System.Data.IsolationLevel.Serializable);
            var dbContext = scope.DbContexts.Get<IGGDbContext>();

            return LoadoutsWithDetails(dbContext)
                .FirstOrDefault(l => dbContext.LoadoutShortcutBindings.Any(s => s.ShortcutIndex == shortcutIndex && s.LoadoutId == l.Id));
        }

        public LoadoutEntity? GetLoadoutForCustomBinding(string binding)
        {
            using var scope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(System.Data.IsolationLevel.Serializable);
            var dbContext = scope.DbContexts.Get<IGGDbContext>();

            return LoadoutsWithDetails(dbContext)
                .FirstOrDefault(l => l.Bindings.Any(b => b.BindingType == "custom" && b.BindingValue == binding));
        }

        /// <summary>
        /// The active loadout is the one deployed most recently. A LastDeployTime equal to the Unix
        /// epoch means the loadout was never deployed.
        /// </summary>
        public LoadoutEntity? GetActiveLoadout()
        {
            using var scope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(System.Data.IsolationLevel.Serializable);
            var dbContext = scope.DbContexts.Get<IGGDbContext>();

            // Get the loadout with the most recent deploy time
            return LoadoutsWithDetails(dbContext)
                .Where(l => l.LastDeployTime != DateTimeOffset.UnixEpoch)
                .AsEnumerable()
                .MaxBy(l => l.LastDeployTime);
        }

        /// <summary>
        /// Same rule as GetActiveLoadout, but it reads only the loadout rows, without configs or
        /// bindings, because only the Id is needed.
        /// </summary>
        public Guid? GetActiveLoadoutId()
        {
            using var scope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(System.Data.IsolationLevel.Serializable);
            var dbContext = scope.DbContexts.Get<IGGDbContext>();

            // Get the loadout with the most recent deploy time
            var activeLoadout = dbContext.Loadouts
                .Where(l => l.LastDeployTime != DateTimeOffset.UnixEpoch)
                .AsEnumerable()
                .MaxBy(l => l.LastDeployTime);

            return activeLoadout?.Id;
        }

        /// <summary>
        /// Same selection as GetActiveLoadout, but uses LastManualDeployTime, so deploys stamped
        /// only by UpdateLoadoutDeployTime do not count.
        /// </summary>
        public LoadoutEntity? GetLastManuallyDeployedLoadout()
        {
            using var scope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(System.Data.IsolationLevel.Serializable);
            var dbContext = scope.DbContexts.Get<IGGDbContext>();

            return LoadoutsWithDetails(dbContext)
                .Where(l => l.LastManualDeployTime != DateTimeOffset.UnixEpoch)
                .AsEnumerable()
                .MaxBy(l => l.LastManualDeployTime);
        }

        public void UpdateLoadoutDeployTime(Guid loadoutId)
        {
            using var scope = _dbContextScopeFactory.CreateWithTransaction(System.Data.IsolationLevel.Serializable);
            var dbContext = scope.DbContexts.Get<IGGDbContext>();

            // The time is read from the TimeProvider when the update is built, and it is written
            // straight to the database.
            dbContext.Loadouts
                .Where(l => l.Id == loadoutId)
                .ExecuteUpdate(s => s.SetProperty(x => x.LastDeployTime, _timeProvider.GetUtcNow()));

            scope.SaveChanges();
        }

        public void UpdateLoadoutDeployAndManualDeployTime(Guid loadoutId)
        {
            using var scope = _dbContextScopeFactory.CreateWithTransaction(System.Data.IsolationLevel.Serializable);
            var dbContext = scope.DbContexts.Get<IGGDbContext>();

            // The time is read once, so both columns get the same value. The loadout then becomes
            // both the active one and the last manually deployed one.
            var now = _timeProvider.GetUtcNow();
            dbContext.Loadouts
                .Where(l => l.Id == loadoutId)
                .ExecuteUpdate(s => s
                    .SetProperty(x => x.LastDeployTime, now)
                    .SetProperty(x => x.LastManualDeployTime, now));

            scope.SaveChanges();
        }

        public void UpdateLoadoutName(Guid loadoutId, string newName)
        {
            try
            {
                using var scope = _dbContextScopeFactory.CreateWithTransaction(System.Data.IsolationLevel.Serializable);
                var dbContext = scope.DbContexts.Get<IGGDbContext>();

                // Renaming to a name another loadout already uses surfaces as a constraint
                // violation, caught below. An unknown id updates nothing and raises no error.
                dbContext.Loadouts
                    .Where(l => l.Id == loadoutId)
                    .ExecuteUpdate(s => s.SetProperty(x => x.Name, newName));

                scope.SaveChanges();
            }
            catch (Exception ex) when (DBUtilities.IsSqliteConstraintViolation(ex))
            {
                throw new LoadoutNameConflictException(
                    $"Cannot rename loadout {loadoutId} to '{newName}' because another loadout already has that name.", ex);
            }
        }

        /// <summary>
        /// Returns the ids of the loadouts that lost the config, so callers can act on them after
        /// the delete.
        /// </summary>
        public IEnumerable<Guid> DeleteConfigFromAllLoadouts(string configType, string configMetadata, string configId)
        {
            using var scope = _dbContextScopeFactory.CreateWithTransaction(System.Data.IsolationLevel.Serializable);
            var dbContext = scope.DbContexts.Get<IGGDbContext>();

            // Get loadout IDs that will be affected before deleting
            var affectedLoadoutIds = dbContext.LoadoutConfigs
                .Where(c => c.ConfigType == configType && c.ConfigMetadata == configMetadata && c.ConfigId == configId)
                .Select(c => c.LoadoutId)
                .Distinct()
                .ToList();

            // Delete the configs
            dbContext.LoadoutConfigs
                .Where(c => c.ConfigType == configType && c.ConfigMetadata == configMetadata && c.ConfigId == configId)
                .ExecuteDelete();

            scope.SaveChanges();

            return affectedLoadoutIds;
        }

        public int GetLoadoutsCount()
        {
            using var scope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(System.Data.IsolationLevel.Serializable);
            var dbContext = scope.DbContexts.Get<IGGDbContext>();

            return dbContext.Loadouts.Count();
        }

        public int GetCustomLoadoutsCount()
        {
            using var scope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(System.Data.IsolationLevel.Serializable);
            var dbContext = scope.DbContexts.Get<IGGDbContext>();

            // This counts binding rows, not loadouts: a loadout with two custom bindings adds 2.
            return dbContext.LoadoutBindings.Count(b => b.BindingType == "custom");
        }

        public IEnumerable<LoadoutShortcutBindingEntity> GetShortcutMappings()
        {
            using var scope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(System.Data.IsolationLevel.Serializable);
            var dbContext = scope.DbContexts.Get<IGGDbContext>();

            var results = new List<LoadoutShortcutBindingEntity>();
            // Copies every shortcut slot row, assigned or not, into a list before the scope
            // closes.
            results.AddRange(dbContext.LoadoutShortcutBindings);
            return results.AsReadOnly();
        }

        /// <summary>
        /// Passing a null loadoutId clears the slot. The slot row must already exist, because Find
        /// looks it up by its key and a missing index throws KeyNotFoundException.
        /// </summary>
        public void UpdateShortcutMapping(int shortcutIndex, Guid? loadoutId)
        {
            using var scope = _dbContextScopeFactory.CreateWithTransaction(System.Data.IsolationLevel.Serializable);
            var dbContext = scope.DbContexts.Get<IGGDbContext>();

            var mapping = dbContext.LoadoutShortcutBindings.Find(shortcutIndex)
                ?? throw new KeyNotFoundException($"Shortcut index {shortcutIndex} not found");

            // The row is tracked after Find, so this assignment is written by SaveChanges without
            // an explicit Update.
            mapping.LoadoutId = loadoutId;
            scope.SaveChanges();
        }

        public int GetShortcutForLoadout(Guid loadoutId)
        {
            using var scope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(System.Data.IsolationLevel.Serializable);
            var dbContext = scope.DbContexts.Get<IGGDbContext>();

            // Returns -1 when no slot holds the loadout. Casting to int? keeps slot 0 apart from
            // "no row": without it, FirstOrDefault would return 0 in both cases.
            return dbContext.LoadoutShortcutBindings
                .Where(s => s.LoadoutId == loadoutId)
                .Select(s => (int?)s.ShortcutIndex)
                .FirstOrDefault() ?? -1;
        }

        /// <summary>
        /// Loads configs and bindings eagerly. AsSplitQuery sends a separate SQL query for each
        /// collection instead of one join, which would repeat each loadout row configs × bindings
        /// times. It returns IQueryable, so callers' Where and FirstOrDefault still run in SQL.
        /// </summary>
        private static IQueryable<LoadoutEntity> LoadoutsWithDetails(IGGDbContext dbContext)
        {
            return dbContext.Loadouts
                .Include(l => l.Configs)
                .Include(l => l.Bindings)
                .AsSplitQuery();
        }
    }
}
