/*
 * Stores and reads user-device associations, opening a database scope with a serializable
 * transaction for each call. GetAll copies every row into a list before its read-only scope is
 * disposed; AddDevice inserts a row only when none exists for the device id and reports whether
 * one already did.
 */
using EntityFramework.DbContextScope.Interfaces;
using GG.Database.Entities;
using System.Data;

namespace GG.Services.Devices;

/// <inheritdoc />
public class UserDeviceRepository : IUserDeviceRepository
{
    private readonly IDbContextScopeFactory _dbContextScopeFactory;

    /// <summary>
    /// Initializes a new instance of the <see cref="UserDeviceRepository" /> class.
    /// </summary>
    /// <param name="dbContextScopeFactory">The database context scope factory.</param>
    public UserDeviceRepository(IDbContextScopeFactory dbContextScopeFactory)
    {
        _dbContextScopeFactory = dbContextScopeFactory ?? throw new ArgumentNullException(nameof(dbContextScopeFactory));
    }

    /// <inheritdoc />
    public IEnumerable<UserDevice> GetAll()
    {
        using IDbContextReadOnlyScope scope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(IsolationLevel.Serializable);
        var dbContext = scope.DbContexts.Get<Database.IGGDbContext>();

        List<UserDevice> userDevices = [];
        // Copies the rows while the scope is still open, so callers never enumerate a query after
        // its context is disposed.
        userDevices.AddRange(dbContext.UserDevices);

        return userDevices;
    }

    /// <inheritdoc />
    public bool AddDevice(int deviceId, DateTimeOffset connectedAt)
    {
        using IDbContextScope scope = _dbContextScopeFactory.CreateWithTransaction(IsolationLevel.Serializable);
        var dbContext = scope.DbContexts.Get<Database.IGGDbContext>();

        // Lookup and insert share one serializable transaction; a match on device id alone means
        // the association exists.
        var existingUserDevice = dbContext.UserDevices.FirstOrDefault(ud => ud.DeviceId == deviceId);

        if (existingUserDevice != null)
        {
            // True means already associated; nothing is written.
            return true;
        }

        // New rows start unhidden, with FirstPlugin set and the given time as first connection.
        dbContext.UserDevices.Add(new UserDevice
        {
            DeviceId = deviceId,
            Hidden = false,
            OptimizedFor = 0,
            FirstPlugin = true,
            FirstConnectionTime = connectedAt,
        });

        scope.SaveChanges();

        // False tells the caller a new association was saved.
        return false;
    }

}
