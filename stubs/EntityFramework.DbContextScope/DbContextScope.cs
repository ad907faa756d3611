// Stands in for the DbContextScope library (EntityFramework.DbContextScope, not served): scopes that hold
// one context per type, each in a transaction at the scope's isolation level. SaveChanges saves and
// commits; Dispose rolls back what was not committed and disposes the contexts.
using System.Data;
using EntityFramework.DbContextScope.Interfaces;
using Microsoft.EntityFrameworkCore;

namespace EntityFramework.DbContextScope;

public sealed class DbContextScopeFactory(IDbContextFactory dbContextFactory) : IDbContextScopeFactory
{
    public IDbContextReadOnlyScope CreateReadOnly() => new DbContextScope(dbContextFactory, null);

    public IDbContextReadOnlyScope CreateReadOnlyWithTransaction(IsolationLevel isolationLevel) =>
        new DbContextScope(dbContextFactory, isolationLevel);

    public IDbContextScope CreateWithTransaction(IsolationLevel isolationLevel) =>
        new DbContextScope(dbContextFactory, isolationLevel);
}

public sealed class DbContextScope(IDbContextFactory dbContextFactory, IsolationLevel? isolationLevel)
    : IDbContextScope, IDbContextReadOnlyScope, IDbContextCollection
{
    private readonly Dictionary<Type, DbContext> _contexts = [];

    public IDbContextCollection DbContexts => this;

    public TDbContext Get<TDbContext>() where TDbContext : class, IDbContext
    {
        if (!_contexts.TryGetValue(typeof(TDbContext), out var context))
        {
            context = (DbContext)(object)dbContextFactory.CreateDbContext<TDbContext>();
            _contexts.Add(typeof(TDbContext), context);
            if (isolationLevel is { } level)
                context.Database.BeginTransaction(level);
        }

        return (TDbContext)(object)context;
    }

    public int SaveChanges()
    {
        var count = 0;
        foreach (var context in _contexts.Values)
        {
            count += context.SaveChanges();
            context.Database.CurrentTransaction?.Commit();
        }

        return count;
    }

    public void Dispose()
    {
        foreach (var context in _contexts.Values)
        {
            context.Database.CurrentTransaction?.Rollback();
            context.Dispose();
        }

        _contexts.Clear();
    }
}
