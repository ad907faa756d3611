/*
 * Declares storage operations on key store entities addressed by an app and key pair: a nullable
 * single lookup, listing by app, add, update, and a delete that returns a bool.
 */
using GG.Database.Entities;
using GG.Models.AppKeyStore;
using System.Collections.Generic;

namespace GG.Services.AppKeyStore
{
    public interface IAppKeyStoreRepository
    {
        Database.Entities.AppKeyStore? GetByAppAndKey(string app, string key);
        IEnumerable<Database.Entities.AppKeyStore> GetAllByApp(string app);
        Database.Entities.AppKeyStore Add(Database.Entities.AppKeyStore appKeyStore);
        void Update(Database.Entities.AppKeyStore appKeyStore);
        bool Delete(string app, string key);
    }
}
