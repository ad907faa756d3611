/*
 * Defines the EF Core model of the SQLite database and the unit of work over it: one DbSet per
 * table, key rules, seed rows and a save path that stamps audit times. Callers query the sets,
 * change entities directly or through the entry helpers, then call SaveChanges. SaveChanges
 * timestamps every added or modified IBaseEntity, and it logs and rethrows update failures.
 */
using GG.Database.Entities;
using GG.Database.Entities.BaseEntity;
using GG.Models.PinnableTab;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using SteelSeries.GG.Logging;

namespace GG.Database;

public sealed class GGDbContext : DbContext, IGGDbContext
{
    private readonly ILogger _logger;

    /// <summary>
    /// EF Core assigns these DbSet properties when the context is constructed, which is why null!
    /// is enough here.
    /// </summary>
    public DbSet<SubApp> SubApps { get; set; } = null!;
    public DbSet<ApplicationSetting> ApplicationSettings { get; set; } = null!;
    public DbSet<AppUpdateMetadata> AppUpdateMetadata { get; set; } = null!;
    public DbSet<AppKeyStore> AppKeyStore { get; set; } = null!;
    public DbSet<DeviceModuleLock> DeviceModuleLocks { get; set; } = null!;
    public DbSet<Device> Devices { get; set; } = null!;
    public DbSet<ChildDevice> ChildDevices { get; set; } = null!;
    public DbSet<UserDevice> UserDevices { get; set; } = null!;
    public DbSet<Configuration> Configurations { get; set; } = null!;
    public DbSet<GlobalDeviceSettings> GlobalDeviceSettings { get; set; } = null!;
    public DbSet<ContentViewHistory> ContentViewHistory { get; set; } = null!;
    public DbSet<PinnableTabEntity> PinnableTab { get; set; } = null!;
    public DbSet<LoadoutEntity> Loadouts { get; set; } = null!;
    public DbSet<LoadoutConfigEntity> LoadoutConfigs { get; set; } = null!;
    public DbSet<LoadoutBindingEntity> LoadoutBindings { get; set; } = null!;
    public DbSet<LoadoutShortcutBindingEntity> LoadoutShortcutBindings { get; set; } = null!;

    /// <summary>
    /// The options carry the SQLite connection; the logger is used only to report failed saves.
    /// </summary>
    public GGDbContext(DbContextOptions dbOptions, ILogger logger) : base(dbOptions)
    {
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
    }

    protected override void ConfigureConventions(ModelConfigurationBuilder configurationBuilder)
    {
        ArgumentNullException.ThrowIfNull(configurationBuilder);
        // Every Guid property is stored as its string form, so Guid columns hold text.
        configurationBuilder.Properties<Guid>().HaveConversion<string>();
    }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        ArgumentNullException.ThrowIfNull(modelBuilder);
        // UserDevice has one row per device, keyed by DeviceId instead of a generated Id.
        modelBuilder.Entity<UserDevice>().HasKey(ud => ud.DeviceId);
        // Device ids and GlobalDeviceSettings device ids are never generated by the database, so
        // callers must set them before inserting.
        modelBuilder.Entity<Device>().Property(d => d.Id).ValueGeneratedNever();
        modelBuilder.Entity<GlobalDeviceSettings>().Property(s => s.DeviceId).ValueGeneratedNever();

        modelBuilder.Entity<LoadoutEntity>(entity =>
        {
            // Loadout ids also come from the caller.
            entity.Property(l => l.Id).ValueGeneratedNever();

            // Configs and Bindings point back to their loadout through LoadoutId alone, with no
            // navigation from the child side.
            entity.HasMany(l => l.Configs)
                .WithOne()
                .HasForeignKey(c => c.LoadoutId);

            entity.HasMany(l => l.Bindings)
                .WithOne()
                .HasForeignKey(b => b.LoadoutId);
        });

        // A loadout can hold one config per ConfigType and ConfigMetadata pair.
        modelBuilder.Entity<LoadoutConfigEntity>()
            .HasKey(c => new { c.LoadoutId, c.ConfigType, c.ConfigMetadata });

        // LoadoutId is not part of this key, so each BindingType and BindingValue pair can exist
        // once across all loadouts.
        modelBuilder.Entity<LoadoutBindingEntity>()
            .HasKey(b => new { b.BindingType, b.BindingValue });

        // Seed rows the services expect to find: every pinnable tab, pinned until the first device
        // resets the pins, and the five shortcut slots, unassigned.
        modelBuilder.Entity<PinnableTabEntity>().HasData(
            PinnableTabName.TabsList.Select(name => new PinnableTabEntity { Name = name, IsPinned = true }));
        // This gives five rows with ShortcutIndex 1, 2, 3, 4 and 5.
        modelBuilder.Entity<LoadoutShortcutBindingEntity>().HasData(
            Enumerable.Range(1, 5).Select(index => new LoadoutShortcutBindingEntity { ShortcutIndex = index }));
        // The sub-apps the services start or ask about: old GG starts with the program, the performance coach's helper
        // is the sub-app launcher (its "-mode" argument), moments and sonar stay disabled until turned on.
        modelBuilder.Entity<SubApp>().HasData(
            new SubApp { Id = 1, Name = "oldGG", ExecutableName = "oldGG.exe", IsEnabled = true, AutoStart = true },
            new SubApp { Id = 2, Name = "performanceCoach", ExecutableName = "TelnoTix.Launcher.exe" },
            new SubApp { Id = 3, Name = "moments", ExecutableName = "moments.exe" },
            new SubApp { Id = 4, Name = "sonar", ExecutableName = "sonar.exe" });
    }

    /// <summary>
    /// Only entities implementing IBaseEntity that are being inserted or updated get timestamps.
    /// Unchanged, deleted and other entities are left alone.
    /// </summary>
    public override int SaveChanges()
    {
        // Update audit timestamps for tracked entities
        foreach (var entry in ChangeTracker.Entries().Where(
            e => e.Entity is IBaseEntity && (e.State is EntityState.Added or EntityState.Modified)))
        {
            var entity = (IBaseEntity)entry.Entity;
            entity.UpdatedAt = DateTimeOffset.UtcNow;

            // On update, CreatedAt is marked unmodified so the stored creation time is kept, even
            // if the entity object carries another value.
            if (entry.State == EntityState.Added)
                entity.CreatedAt = DateTimeOffset.UtcNow;
            else
                entry.Property("CreatedAt").IsModified = false;
        }

        // DbUpdateConcurrencyException derives from DbUpdateException, so it must be caught first
        // to get its own log message. Both are rethrown unchanged.
        try
        {
            return base.SaveChanges();
        }
        catch (DbUpdateConcurrencyException e)
        {
            _logger.Error(e, "DB concurrency error");
            throw;
        }
        catch (DbUpdateException e)
        {
            _logger.Error(e, "DB update error");
            throw;
        }
    }

    /// <summary>
    /// These helpers expose Entry operations to code that works through IGGDbContext: forcing a
    /// state such as Modified, or copying property values from another object onto a tracked
    /// entity.
    /// </summary>
    public void SetEntityState(object entity, EntityState state)
    {
        Entry(entity).State = state;
    }

    public void SetValues(object entity, object values)
    {
        Entry(entity).CurrentValues.SetValues(values);
    }

    public object GetEntity(object entity)
    {
        return Entry(entity).Entity;
    }

    /// <summary>
    /// This delegates to DbContext disposal, which releases the context and what it tracks.
    /// </summary>
    public void Dispose()
    {
        base.Dispose();
    }
}
