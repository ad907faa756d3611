/*
 * Persists view records keyed by content name, each with a last-seen timestamp. Exists checks for
 * a row with that name inside a read-only serializable transaction. Upsert looks the name up
 * inside a writable serializable transaction, then either updates the timestamp on the found row
 * or adds a new row, and saves.
 */
using GG.Database;
using GG.Database.Entities;
using EntityFramework.DbContextScope.Interfaces;
using System;
using System.Data;
using System.Linq;

namespace GG.Services.ContentViewHistory;

public class ContentViewHistoryRepository : IContentViewHistoryRepository
{
    private readonly IDbContextScopeFactory _dbContextScopeFactory;
    public ContentViewHistoryRepository(IDbContextScopeFactory dbContextScopeFactory)
    {
        _dbContextScopeFactory = dbContextScopeFactory ?? throw new ArgumentNullException(nameof(dbContextScopeFactory));
    }

    public bool Exists(string name)
    {
        using var dbContextScope = _dbContextScopeFactory.CreateReadOnlyWithTransaction(
            IsolationLevel.Serializable);

        return dbContextScope.DbContexts.Get<IGGDbContext>()
            .ContentViewHistory
            .Any(c => c.Name == name);
    }

    public void Upsert(string name, DateTimeOffset lastSeenTimestamp)
    {
        using var dbContextScope = _dbContextScopeFactory.CreateWithTransaction(
            IsolationLevel.Serializable);

        var dbContext = dbContextScope.DbContexts.Get<IGGDbContext>();
        // When several rows share a name, only the first one returned is updated.
        var existingEntry = dbContext.ContentViewHistory.FirstOrDefault(c => c.Name == name);

        if (existingEntry != null)
        {
            // Update existing entry
            existingEntry.LastSeenTimestamp = lastSeenTimestamp;
            dbContext.ContentViewHistory.Update(existingEntry);
        }
        else
        {
            // Insert new entry with the provided timestamp
            var newEntry = new GG.Database.Entities.ContentViewHistory
            {
                Name = name,
                LastSeenTimestamp = lastSeenTimestamp
            };
            dbContext.ContentViewHistory.Add(newEntry);
        }
        
        // Saving inside the same serializable transaction makes the lookup and the write one unit,
        // so the choice between update and insert is based on what the transaction read.
        dbContextScope.SaveChanges();
    }
}
