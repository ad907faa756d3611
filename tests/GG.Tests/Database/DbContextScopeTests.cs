using System.Data;
using GG.Database;
using Microsoft.EntityFrameworkCore;

namespace GG.Tests.Database;

public class DbContextScopeTests
{
    // The update runs at once inside the scope's transaction, as LoadoutsRepository's bulk updates do,
    // so only the scope decides whether it stays.
    private static void AssignSlotOne(TestDatabase database, Guid loadoutId, bool save)
    {
        using var scope = database.ScopeFactory.CreateWithTransaction(IsolationLevel.Serializable);
        scope.DbContexts.Get<IGGDbContext>().LoadoutShortcutBindings
            .Where(s => s.ShortcutIndex == 1)
            .ExecuteUpdate(s => s.SetProperty(x => x.LoadoutId, (Guid?)loadoutId));
        if (save)
            scope.SaveChanges();
    }

    private static Guid? SlotOne(TestDatabase database)
    {
        using var scope = database.ScopeFactory.CreateReadOnlyWithTransaction(IsolationLevel.Serializable);
        return scope.DbContexts.Get<IGGDbContext>().LoadoutShortcutBindings.Find(1)!.LoadoutId;
    }

    [Fact]
    public void ScopeRollsBackWithoutSaveChangesAndCommitsWithIt()
    {
        using var database = new TestDatabase();
        var loadoutId = Guid.NewGuid();

        AssignSlotOne(database, loadoutId, save: false);
        Assert.Null(SlotOne(database));

        AssignSlotOne(database, loadoutId, save: true);
        Assert.Equal(loadoutId, SlotOne(database));
    }
}
