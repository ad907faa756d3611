/*
 * Reads and writes application setting rows through Entity Framework scopes. Each call opens its
 * own scope with a serializable transaction: reads use a read-only scope, and the update inserts
 * or updates a row by key and then saves.
 */
using System.Data;
using EntityFramework.DbContextScope.Interfaces;

using GG.Database;
using GG.Database.Entities;

namespace GG.Services.ApplicationSettings
{
    public class ApplicationSettingsRepository : IApplicationSettingsRepository
    {
        private readonly IDbContextScopeFactory _dbContextScopeFactory;

        public ApplicationSettingsRepository(IDbContextScopeFactory dbContextFactory)
        {
            _dbContextScopeFactory = dbContextFactory ?? throw new ArgumentNullException(nameof(dbContextFactory));
        }

        public IEnumerable<ApplicationSetting> GetApplicationSettings()
        {
            using (IDbContextReadOnlyScope dbContextScope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(IsolationLevel.Serializable))
            {
                IGGDbContext dbContext = dbContextScope.DbContexts.Get<IGGDbContext>();
                List<ApplicationSetting> results = new List<ApplicationSetting>();
                // All rows are copied into a list before the scope is disposed, so the returned
                // sequence does not depend on the disposed context.
                results.AddRange(dbContext.ApplicationSettings);
                return results;
            }
        }

        public ApplicationSetting? GetApplicationSetting(string key)
        {
            using (IDbContextReadOnlyScope dbContextScope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(IsolationLevel.Serializable))
            {
                IGGDbContext dbContext = dbContextScope.DbContexts.Get<IGGDbContext>();
                // Find looks up the entity by its primary key and returns null when no row
                // matches.
                return dbContext.ApplicationSettings.Find(key);
            }
        }

        public void UpdateApplicationSetting(ApplicationSetting applicationSetting)
        {
            using (IDbContextScope dbContextScope = _dbContextScopeFactory.CreateWithTransaction(IsolationLevel.Serializable))
            {
                IGGDbContext dbContext = dbContextScope.DbContexts.Get<IGGDbContext>();
                // The existence check and the Add or Update happen in the same serializable
                // transaction; Update marks every property of an existing row as modified.
                if (!dbContext.ApplicationSettings.Any(a => a.Key == applicationSetting.Key))
                {
                    dbContext.ApplicationSettings.Add(applicationSetting);
                }
                else
                {
                    dbContext.ApplicationSettings.Update(applicationSetting);
                }
                // Nothing reaches the database until SaveChanges; if the scope were disposed
                // without it, the change would be discarded.
                dbContextScope.SaveChanges();
            }
        }
    }
}
