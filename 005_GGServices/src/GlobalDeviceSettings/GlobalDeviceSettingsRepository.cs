/*
 * Reads and seeds the stored global settings row for a device through database context scopes. The
 * existence check runs in a read-only scope. The insert runs in a serializable transaction that
 * checks again before adding, so the check and the write act as one step. The caller passes
 * settings already serialized to JSON.
 */
using System;
using System.Linq;
using EntityFramework.DbContextScope.Interfaces;
using GG.Database;
using System.Data;
using GlobalDeviceSettingsEntity = GG.Database.Entities.GlobalDeviceSettings;

namespace GG.Services.GlobalDeviceSettings;

public class GlobalDeviceSettingsRepository : IGlobalDeviceSettingsRepository
{
    private readonly IDbContextScopeFactory _dbContextScopeFactory;

    public GlobalDeviceSettingsRepository(IDbContextScopeFactory dbContextScopeFactory)
    {
        _dbContextScopeFactory = dbContextScopeFactory ?? throw new ArgumentNullException(nameof(dbContextScopeFactory));
    }

    public bool ExistsForDevice(int deviceId)
    {
        using var scope = _dbContextScopeFactory.CreateReadOnly();
        var context = scope.DbContexts.Get<IGGDbContext>();
        return context.GlobalDeviceSettings.Any(s => s.DeviceId == deviceId);
    }

    public bool InsertDefaultsIfMissing(int deviceId, string settingsJson)
    {
        // Serializable isolation keeps the check and the add in one transaction, so no row for the
        // same device can appear between them.
        using var scope = _dbContextScopeFactory.CreateWithTransaction(IsolationLevel.Serializable);
        var context = scope.DbContexts.Get<IGGDbContext>();

        if (context.GlobalDeviceSettings.Any(s => s.DeviceId == deviceId))
        {
            return true;
        }

        context.GlobalDeviceSettings.Add(new GlobalDeviceSettingsEntity
        {
            DeviceId = deviceId,
            Settings = settingsJson,
        });
        scope.SaveChanges();

        // Returns true when a row already existed and nothing was written, and false after a new
        // row is saved.
        return false;
    }
}
