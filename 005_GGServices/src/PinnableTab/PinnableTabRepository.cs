/*
 * Reads and writes PinnableTabEntity rows through scopes from IDbContextScopeFactory, opening a
 * new scope with a serializable transaction on every call. Reads use read-only scopes. The update
 * uses a writable scope and saves before the scope is disposed. No context outlives a single
 * method.
 */
using System;
using System.Collections.Generic;
using EntityFramework.DbContextScope.Interfaces;
using GG.Database;
using GG.Database.Entities;

namespace GG.Services.PinnableTab;

public class PinnableTabRepository : IPinnableTabRepository
{
    readonly IDbContextScopeFactory _dbContextScopeFactory;

    public PinnableTabRepository(IDbContextScopeFactory dbContextScopeFactory)
    {
        _dbContextScopeFactory = dbContextScopeFactory ?? throw new ArgumentNullException(nameof(dbContextScopeFactory));
    }

    public IEnumerable<PinnableTabEntity> GetPinnableTabs()
    {
        using var ambientDbContextScope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(System.Data.IsolationLevel.Serializable);
        IGGDbContext ggDbContext = ambientDbContextScope.DbContexts.Get<IGGDbContext>();
        List<PinnableTabEntity> pinnableTabEntities = new List<PinnableTabEntity>();
        // Copying the set into a list loads the rows while the scope is still open. Returning the
        // set itself would enumerate it after the context is disposed.
        pinnableTabEntities.AddRange(ggDbContext.PinnableTab);
        return pinnableTabEntities.AsReadOnly();
    }

    public PinnableTabEntity? GetPinnableTabByName(string name)
    {
        using var ambientDbContextScope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(System.Data.IsolationLevel.Serializable);
        IGGDbContext ggDbContext = ambientDbContextScope.DbContexts.Get<IGGDbContext>();
        // Find matches the value against the entity's primary key and returns null when no row has
        // it.
        return ggDbContext.PinnableTab.Find(name);
    }

    public void UpdatePinnableTab(PinnableTabEntity pinnableTabEntity)
    {
        using var ambientDbContextScope = _dbContextScopeFactory.CreateWithTransaction(System.Data.IsolationLevel.Serializable);
        IGGDbContext ggDbContext = ambientDbContextScope.DbContexts.Get<IGGDbContext>();
        // Update attaches the given entity and marks it modified. This lets an instance read in an
        // earlier, already disposed scope be saved here.
        ggDbContext.PinnableTab.Update(pinnableTabEntity);
        ambientDbContextScope.SaveChanges();
    }
}
