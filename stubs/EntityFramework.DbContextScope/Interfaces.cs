// Stands in for the DbContextScope library (EntityFramework.DbContextScope, not served): the interfaces
// that 002 and 005 use, with only the members they call.
using System.Data;

namespace EntityFramework.DbContextScope.Interfaces;

/// <summary>Marks a context a scope can hand out; the implementation must be an EF Core DbContext.</summary>
public interface IDbContext
{
}

public interface IDbContextFactory
{
    TDbContext CreateDbContext<TDbContext>() where TDbContext : class, IDbContext;
}

public interface IDbContextCollection
{
    TDbContext Get<TDbContext>() where TDbContext : class, IDbContext;
}

public interface IDbContextReadOnlyScope : IDisposable
{
    IDbContextCollection DbContexts { get; }
}

public interface IDbContextScope : IDisposable
{
    IDbContextCollection DbContexts { get; }

    int SaveChanges();
}

public interface IDbContextScopeFactory
{
    IDbContextReadOnlyScope CreateReadOnly();

    IDbContextReadOnlyScope CreateReadOnlyWithTransaction(IsolationLevel isolationLevel);

    IDbContextScope CreateWithTransaction(IsolationLevel isolationLevel);
}
