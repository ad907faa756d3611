using EntityFramework.DbContextScope;
using EntityFramework.DbContextScope.Interfaces;
using GG.Database;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using SteelSeries.GG.Logging;

namespace GG.Tests.Database;

/// <summary>
/// A real SQLite file in a temp folder, its schema and seed rows made with EnsureCreated, and the
/// scope factory over 002's DbContextFactory, as the main program joins them.
/// </summary>
public sealed class TestDatabase : IDisposable
{
    private readonly string _folder = Directory.CreateTempSubdirectory("gg-db-").FullName;
    private readonly ServiceProvider _services;

    public IDbContextScopeFactory ScopeFactory { get; }

    public TestDatabase()
    {
        var logger = Logger.Create(_folder);
        _services = new ServiceCollection().AddSingleton<ILogger>(logger).BuildServiceProvider();
        IDbContextFactory contextFactory = new DbContextFactory(Path.Combine(_folder, "gg.db"), _services, logger);
        using (var context = (DbContext)(object)contextFactory.CreateDbContext<IGGDbContext>())
            context.Database.EnsureCreated();
        ScopeFactory = new DbContextScopeFactory(contextFactory);
    }

    public void Dispose()
    {
        _services.Dispose();
        Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
        Directory.Delete(_folder, true);
    }
}
