/*
 * Reads and writes per-module lock flags in the database's DeviceModuleLocks set, opening a
 * serializable transaction scope from the injected factory for each call. GetDeviceModuleLocks
 * copies the rows into (ModuleId, Locked) pairs while a read-only scope is open. SetLocked inserts
 * or updates the single row keyed by module ID and commits it through its scope.
 */
using System.Data;
using System.Linq.Expressions;
using EntityFramework.DbContextScope.Interfaces;
using GG.Database;
using GG.Database.Entities;
using GG.Services.DeviceModuleLoader.ModuleInformationService;

namespace GG.Services.DeviceModuleLoader;

public class DeviceModuleLocksRepository : IDeviceModuleLocksRepository
{
    private readonly IDbContextScopeFactory _dbContextScopeFactory;

    /// <summary>
    ///     Initializes a new instance of the <see cref="DeviceModuleLocksRepository" /> class.
    /// </summary>
    /// <param name="dbContextFactory">The service-provider-based factory for creating DbContextScopes.</param>
    public DeviceModuleLocksRepository(IDbContextScopeFactory dbContextFactory)
    {
        _dbContextScopeFactory = dbContextFactory ?? throw new ArgumentNullException(nameof(dbContextFactory));
    }

    /// <inheritdoc />
    public IEnumerable<(string ModuleId, bool Locked)> GetDeviceModuleLocks()
    {
        using IDbContextReadOnlyScope scope =
            _dbContextScopeFactory.CreateReadOnlyWithTransaction(IsolationLevel.Serializable);

        IGGDbContext db = scope.DbContexts.Get<IGGDbContext>();

        List<(string ModuleId, bool Locked)> moduleLocks = new();
        // The query is run and copied into this list before the scope is disposed at method exit,
        // so callers enumerate plain in-memory tuples after the transaction has ended.
        moduleLocks.AddRange(db.DeviceModuleLocks.Select(m => ValueTuple.Create(m.ModuleID, m.Locked)));

        return moduleLocks.AsReadOnly();
    }

    /// <inheritdoc />
    public void SetLocked(string moduleID, bool locked)
    {
        using IDbContextScope scope =
            _dbContextScopeFactory.CreateWithTransaction(IsolationLevel.Serializable);

        IGGDbContext db = scope.DbContexts.Get<IGGDbContext>();

        DeviceModuleLock deviceModuleLock = new()
        {
            ModuleID = moduleID,
            Locked = locked
        };

        // Chooses Add when no row has this module ID and Update otherwise, so calling
        // SetLocked("x", true) and then SetLocked("x", false) inserts one row and then overwrites
        // its flag.
        if (!db.DeviceModuleLocks.Any(a => a.ModuleID == deviceModuleLock.ModuleID))
        {
            db.DeviceModuleLocks.Add(deviceModuleLock);
        }
        else
        {
            db.DeviceModuleLocks.Update(deviceModuleLock);
        }

        // The Add or Update above is written to the database only by this call.
        scope.SaveChanges();
    }
}
