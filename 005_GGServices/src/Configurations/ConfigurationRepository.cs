/*
 * Reads and writes per-device, per-user configuration rows, opening a serializable transaction
 * through the scope factory on every call. GetAllForDevice returns the non-deleted configurations
 * for one device and user as a list. UpsertProfileSettings either inserts a new row holding the
 * serialized property dictionary or merges the given properties into the stored settings. The
 * settings parser converts between the stored settings text and the key-to-value dictionary in
 * both directions.
 */
using GG.Database.Entities;
using GG.Database;
using GG.Services.GenericProperties;
using EntityFramework.DbContextScope.Interfaces;
using SteelSeries.GG.DeviceModuleInterface.GenericProperties;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace GG.Services.Configurations;

public class ConfigurationRepository : IConfigurationRepository
{
    private readonly IDbContextScopeFactory _dbContextScopeFactory;
    private readonly IGenericPropertySettingsParser _genericPropertySettingsParser;

    public ConfigurationRepository(
        IDbContextScopeFactory dbContextScopeFactory,
        IGenericPropertySettingsParser genericPropertySettingsParser)    {
        _dbContextScopeFactory = dbContextScopeFactory ?? throw new System.ArgumentNullException(nameof(dbContextScopeFactory));
        _genericPropertySettingsParser = genericPropertySettingsParser ?? throw new System.ArgumentNullException(nameof(genericPropertySettingsParser));
    }

    public IEnumerable<Configuration> GetAllForDevice(int deviceId, int userId)
    {
        using var dbContextScope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(
            IsolationLevel.Serializable);

        // The spread enumerates the query into a list before the using scope disposes at method
        // exit, so the caller receives rows that no longer need the open context.
        return [
            .. dbContextScope
                .DbContexts
                .Get<IGGDbContext>()
                .Configurations
                .Where(c => c.DeviceId == deviceId && c.UserId == userId && !c.IsDeleted),
        ];
    }

    public void UpsertProfileSettings(string profileGuid, int deviceId, int userId, Dictionary<GenericPropertyKey, IGenericPropertyData> properties)
    {
        using var dbContextScope = _dbContextScopeFactory.CreateWithTransaction(
            IsolationLevel.Serializable);
        var dbContext = dbContextScope.DbContexts.Get<IGGDbContext>();

        // The lookup matches on Id alone. deviceId and userId are only written when a row is
        // inserted, and a row with IsDeleted set is still found and updated.
        var profile = dbContext.Configurations.FirstOrDefault(c => c.Id == profileGuid);
        if (profile == null)
        {
            dbContext.Configurations.Add(new Configuration
            {
                Id = profileGuid,
                DeviceId = deviceId,
                UserId = userId,
                Settings = _genericPropertySettingsParser.Serialize(properties),
            });
        }
        else
        {
            var profileSettings = _genericPropertySettingsParser.Parse(profile.Settings, "configuration settings");
            // The merge overwrites keys that are present in properties and keeps every other
            // stored key. For example, stored {A:1, B:2} merged with {B:3, C:4} gives {A:1, B:3,
            // C:4}. No key is ever removed.
            foreach (var (key, value) in properties)
            {
                profileSettings[key] = value;
            }
            profile.Settings = _genericPropertySettingsParser.Serialize(profileSettings);
        }

        // The insert or update is persisted only by this call, inside the serializable transaction
        // opened above.
        dbContextScope.SaveChanges();
    }
}
