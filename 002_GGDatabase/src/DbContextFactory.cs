/*
 * Builds GGDbContext instances for the DbContextScope library over one SQLite file. The
 * constructor fixes the connection settings once. Each CreateDbContext call wraps them in a new
 * connection and options, then has the service provider build the context around those options.
 */
using EntityFramework.DbContextScope.Interfaces;
using GG.IoC.Extensions;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using SteelSeries.GG.Logging;

namespace GG.Database;

public class DbContextFactory : IDbContextFactory
{
    private readonly IServiceProvider _services;
    private readonly ILogger _logger;
    private readonly string _connectionString;

    public DbContextFactory(string databaseFile, IServiceProvider services, ILogger logger)
    {
        if (string.IsNullOrEmpty(databaseFile))
            throw new ArgumentException($"'{nameof(databaseFile)}' cannot be null or empty.", nameof(databaseFile));

        _services = services ?? throw new ArgumentNullException(nameof(services));
        _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        // ReadWriteCreate creates the database file on first open if it is absent, and ForeignKeys
        // = false leaves SQLite's foreign-key enforcement off.
        _connectionString = new SqliteConnectionStringBuilder
        {
            DataSource = databaseFile,
            Mode = SqliteOpenMode.ReadWriteCreate,
            Cache = SqliteCacheMode.Private,
            ForeignKeys = false
        }.ConnectionString;
    }

    TDbContext IDbContextFactory.CreateDbContext<TDbContext>()
    {
        using var connection = new SqliteConnection(_connectionString);
        var builder = new DbContextOptionsBuilder<GGDbContext>();
        builder.UseSqlite(connection);
        // The as cast gives null whenever TDbContext is neither GGDbContext nor one of its bases,
        // which ends in the exception below.
        var instance = _services.CreateInstance<GGDbContext>(builder.Options) as TDbContext;
        return instance ?? throw new InvalidOperationException("Could not create DB context");
    }
}
