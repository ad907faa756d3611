/*
 * Reads and writes app_keystore rows through EF Core. Each method opens and disposes its own
 * DbContextScope with a serializable transaction. Reads use read-only scopes, and writes call
 * SaveChanges before the scope closes. The entities returned here outlive their scope, and
 * AppKeyStoreService passes them back into Update.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EntityFramework.DbContextScope.Interfaces;
using GG.Database;

namespace GG.Services.AppKeyStore
{
    /// <summary>
    /// The app_keystore rows, each call in its own serializable transaction.
    /// </summary>
    public class AppKeyStoreRepository : IAppKeyStoreRepository
    {
        private readonly IDbContextScopeFactory _dbContextScopeFactory;

        public AppKeyStoreRepository(IDbContextScopeFactory dbContextScopeFactory)
        {
            _dbContextScopeFactory = dbContextScopeFactory ?? throw new ArgumentNullException(nameof(dbContextScopeFactory));
        }

        public Database.Entities.AppKeyStore? GetByAppAndKey(string app, string key)
        {
            using var dbContextScope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(IsolationLevel.Serializable);
            // Find looks up the row by primary key in the order app, key, and gives null when no
            // row matches.
            return dbContextScope.DbContexts.Get<IGGDbContext>().AppKeyStore.Find(app, key);
        }

        public IEnumerable<Database.Entities.AppKeyStore> GetAllByApp(string app)
        {
            using var dbContextScope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(IsolationLevel.Serializable);
            // ToList runs the query while the scope is still open; a deferred query would only run
            // after the scope is disposed.
            return dbContextScope.DbContexts.Get<IGGDbContext>().AppKeyStore.Where(a => a.App == app).ToList();
        }

        public Database.Entities.AppKeyStore Add(Database.Entities.AppKeyStore appKeyStore)
        {
            using var dbContextScope = _dbContextScopeFactory.CreateWithTransaction(IsolationLevel.Serializable);
            dbContextScope.DbContexts.Get<IGGDbContext>().AppKeyStore.Add(appKeyStore);
            dbContextScope.SaveChanges();
            // The same instance, with whatever SaveChanges filled in.
            return appKeyStore;
        }

        public void Update(Database.Entities.AppKeyStore appKeyStore)
        {
            using var dbContextScope = _dbContextScopeFactory.CreateWithTransaction(IsolationLevel.Serializable);
            // Update attaches the entity, which may come from an earlier scope, and marks it
            // modified so that SaveChanges writes its columns.
            dbContextScope.DbContexts.Get<IGGDbContext>().AppKeyStore.Update(appKeyStore);
            dbContextScope.SaveChanges();
        }

        public bool Delete(string app, string key)
        {
            using var dbContextScope = _dbContextScopeFactory.CreateWithTransaction(IsolationLevel.Serializable);
            var dbContext = dbContextScope.DbContexts.Get<IGGDbContext>();
            var appKeyStore = dbContext.AppKeyStore.Find(app, key);
            if (appKeyStore == null)
            {
                // Nothing to remove, so it returns false without saving.
                return false;
            }

            dbContext.AppKeyStore.Remove(appKeyStore);
            dbContextScope.SaveChanges();
            return true;
        }
    }
}
