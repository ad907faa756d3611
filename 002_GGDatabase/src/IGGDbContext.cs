/*
 * Describes the application's Entity Framework Core database context, joining the DbContextScope
 * IDbContext contract with IDisposable. It exposes one DbSet per entity type, covering apps,
 * settings, keys, devices, configurations and loadouts, plus three untyped helpers for tracking
 * state, value copying and entity access.
 */
using EntityFramework.DbContextScope.Interfaces;
using GG.Database.Entities;
using Microsoft.EntityFrameworkCore;

namespace GG.Database;

public interface IGGDbContext : IDbContext, IDisposable
{
    DbSet<SubApp> SubApps { get; set; }

    DbSet<ApplicationSetting> ApplicationSettings { get; set; }

    DbSet<AppUpdateMetadata> AppUpdateMetadata { get; set; }

    DbSet<AppKeyStore> AppKeyStore { get; set; }

    DbSet<DeviceModuleLock> DeviceModuleLocks { get; set; }

    DbSet<Device> Devices { get; set; }

    DbSet<ChildDevice> ChildDevices { get; set; }

    DbSet<UserDevice> UserDevices { get; set; }

    DbSet<Configuration> Configurations { get; set; }

    DbSet<GlobalDeviceSettings> GlobalDeviceSettings { get; set; }

    DbSet<ContentViewHistory> ContentViewHistory { get; set; }

    DbSet<PinnableTabEntity> PinnableTab { get; set; }

    DbSet<LoadoutEntity> Loadouts { get; set; }

    DbSet<LoadoutConfigEntity> LoadoutConfigs { get; set; }

    DbSet<LoadoutBindingEntity> LoadoutBindings { get; set; }

    DbSet<LoadoutShortcutBindingEntity> LoadoutShortcutBindings { get; set; }

    /// <summary>
    /// Takes an EF Core EntityState value, such as Modified or Deleted, for any entity object.
    /// </summary>
    void SetEntityState(object entity, EntityState state);

    void SetValues(object entity, object values);

    object GetEntity(object entity);
}
