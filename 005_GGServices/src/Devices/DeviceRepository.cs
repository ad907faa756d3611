/*
 * Persists device records through DbContextScope: each public method opens its own serializable
 * transaction, gets the IGGDbContext from the scope, and then either reads devices or changes
 * tracked ones before a single SaveChanges. FindByModuleName is the shared lookup by module name
 * for every method except the two list readers. Connection state lives on the Device row itself:
 * DeviceConnected sets it and RecordDisconnected clears it. SyncCatalog adds or renames rows from
 * a catalog and leaves connection fields alone.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EntityFramework.DbContextScope.Interfaces;
using GG.Database;
using GG.Database.Entities;

namespace GG.Services.Devices
{
    /// <summary>
    /// EF Core-backed implementation of <see cref="IDeviceRepository"/>.
    ///
    /// Every method uses a DbContextScope transaction:
    /// CreateWithTransaction for writes, CreateReadOnlyWithTransaction for reads.
    /// </summary>
    public class DeviceRepository : IDeviceRepository
    {
        /// <summary>
        /// Each call gets a fresh scope from this factory; the repository keeps no context or
        /// entity between calls.
        /// </summary>
        private readonly IDbContextScopeFactory _dbContextScopeFactory;

        public DeviceRepository(IDbContextScopeFactory dbContextScopeFactory)
        {
            _dbContextScopeFactory = dbContextScopeFactory
                ?? throw new ArgumentNullException(nameof(dbContextScopeFactory));
        }

        /// <inheritdoc />
        public Device? DeviceConnected(string moduleName, string productName, int connectedProductId)
        {
            using (var dbContextScope = _dbContextScopeFactory.CreateWithTransaction(IsolationLevel.Serializable))
            {
                var db = dbContextScope.DbContexts.Get<IGGDbContext>();

                // Unknown module names are not created here, because only SyncCatalog adds rows. A
                // connect for a module that is not yet in the catalog returns null and changes
                // nothing.
                var device = FindByModuleName(db.Devices, moduleName);

                if (device is null)
                {
                    return null;
                }

                device.ProductName = productName;
                device.Connected = true;
                device.ConnectedProductId = connectedProductId;
                db.Devices.Update(device);

                // The three field changes commit in the same serializable transaction as the
                // lookup that found the row.
                dbContextScope.SaveChanges();

                return device;
            }
        }

        /// <inheritdoc />
        public void RecordDisconnected(string moduleName)
        {
            using (var dbContextScope = _dbContextScopeFactory.CreateWithTransaction(IsolationLevel.Serializable))
            {
                var db = dbContextScope.DbContexts.Get<IGGDbContext>();

                var device = FindByModuleName(db.Devices, moduleName);

                if (device is null)
                {
                    return;
                }

                device.Connected = false;
                // Zero marks "no connected product"; ProductName keeps the last reported value.
                device.ConnectedProductId = 0;
                db.Devices.Update(device);

                dbContextScope.SaveChanges();
            }
        }

        /// <inheritdoc />
        public IEnumerable<Device> GetAll()
        {
            using (var readOnlyScope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(IsolationLevel.Serializable))
            {
                var db = readOnlyScope.DbContexts.Get<IGGDbContext>();

                var list = new List<Device>();
                // The DbSet is enumerated here, while the scope and its context are still alive.
                // Returning the query itself would defer enumeration until after the using block
                // has disposed the scope.
                list.AddRange(db.Devices);
                return list.AsReadOnly();
            }
        }

        /// <inheritdoc />
        public IEnumerable<Device> GetConnected()
        {
            using (var readOnlyScope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(IsolationLevel.Serializable))
            {
                var db = readOnlyScope.DbContexts.Get<IGGDbContext>();

                var list = new List<Device>();
                // Where on the DbSet becomes part of the query, so only connected rows are loaded.
                // They are copied into the list before the scope closes.
                list.AddRange(db.Devices.Where(d => d.Connected));
                return list.AsReadOnly();
            }
        }

        /// <inheritdoc />
        public void SyncCatalog(IReadOnlyList<DeviceCatalogEntry> entries)
        {
            using (var dbContextScope = _dbContextScopeFactory.CreateWithTransaction(IsolationLevel.Serializable))
            {
                var db = dbContextScope.DbContexts.Get<IGGDbContext>();

                foreach (var entry in entries)
                {
                    // Each entry is looked up on its own. An entry whose module already exists
                    // only has its ProductName refreshed; Id and the connection fields stay as
                    // they are.
                    var existing = FindByModuleName(db.Devices, entry.ModuleName);

                    if (existing is null)
                    {
                        // A new row takes its primary key from the catalog. An entry with no
                        // EngineId and no existing row is skipped without error, while an entry
                        // with an EngineId adds a Device with that Id.
                        if (entry.EngineId is { } id)
                        {
                            db.Devices.Add(new Device
                            {
                                Id = id,
                                ModuleName = entry.ModuleName,
                                ProductName = entry.ProductName
                            });
                        }
                    }
                    else
                    {
                        existing.ProductName = entry.ProductName;
                        db.Devices.Update(existing);
                    }
                }

                // All adds and updates from the loop commit together. If an exception is thrown
                // earlier, SaveChanges is never reached and none of them are saved.
                dbContextScope.SaveChanges();
            }
        }

        private static Device? FindByModuleName(IEnumerable<Device> devices, string moduleName)
        {
            // String == is an exact, case-sensitive comparison. If several rows share a module
            // name, the first one returned is used.
            return devices.FirstOrDefault(d => d.ModuleName == moduleName);
        }
    }
}
