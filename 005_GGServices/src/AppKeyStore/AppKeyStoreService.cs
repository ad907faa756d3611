/*
 * Turns repository entities into AppKeyStoreData, so callers get copies rather than entities; an
 * absent row comes back as null, and an app with no rows gives an empty list.
 */
using GG.Models.AppKeyStore;
using System.Collections.Generic;
using System.Linq;

namespace GG.Services.AppKeyStore
{
    /// <summary>
    /// The key store as AppKeyStoreData, over the app_keystore rows.
    /// </summary>
    public class AppKeyStoreService : IAppKeyStoreService
    {
        private readonly IAppKeyStoreRepository _repository;

        public AppKeyStoreService(IAppKeyStoreRepository repository)
        {
            _repository = repository ?? throw new ArgumentNullException(nameof(repository));
        }

        public AppKeyStoreData? GetByAppAndKey(string app, string key)
        {
            var appKeyStore = _repository.GetByAppAndKey(app, key);
            return appKeyStore == null ? null : ToData(appKeyStore);
        }

        public IReadOnlyList<AppKeyStoreData> GetAllByApp(string app)
        {
            return _repository.GetAllByApp(app).Select(ToData).ToList();
        }

        /// <summary>
        /// Reads first, then adds or updates in a second repository call, each in its own
        /// transaction. For example, the first call for ("a", "k", "v") adds a row and returns
        /// created as true; a later call with "w" changes that row's Value and returns false.
        /// </summary>
        public (AppKeyStoreData appKeyStore, bool created) CreateOrUpdate(string app, string key, string value)
        {
            var appKeyStore = _repository.GetByAppAndKey(app, key);
            if (appKeyStore == null)
            {
                appKeyStore = _repository.Add(new Database.Entities.AppKeyStore { App = app, Key = key, Value = value });
                return (ToData(appKeyStore), true);
            }

            // The entity from the read is changed and handed to Update, which attaches it to a new
            // scope.
            appKeyStore.Value = value;
            _repository.Update(appKeyStore);
            return (ToData(appKeyStore), false);
        }

        public bool Delete(string app, string key)
        {
            return _repository.Delete(app, key);
        }

        /// <summary>
        /// Copies all five fields, timestamps included, as they stand on the entity.
        /// </summary>
        private static AppKeyStoreData ToData(Database.Entities.AppKeyStore appKeyStore)
        {
            return new AppKeyStoreData
            {
                App = appKeyStore.App,
                Key = appKeyStore.Key,
                Value = appKeyStore.Value,
                CreatedAt = appKeyStore.CreatedAt,
                UpdatedAt = appKeyStore.UpdatedAt
            };
        }
    }
}
