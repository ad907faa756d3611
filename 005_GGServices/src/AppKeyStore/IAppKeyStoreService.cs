/*
 * Declares key store access by app and key on model objects. CreateOrUpdate returns the saved
 * entry together with a created flag.
 */
using GG.Models.AppKeyStore;
using System.Collections.Generic;

namespace GG.Services.AppKeyStore
{
    public interface IAppKeyStoreService
    {
        AppKeyStoreData? GetByAppAndKey(string app, string key);
        IReadOnlyList<AppKeyStoreData> GetAllByApp(string app);
        (AppKeyStoreData appKeyStore, bool created) CreateOrUpdate(string app, string key, string value);
        bool Delete(string app, string key);
    }
}
