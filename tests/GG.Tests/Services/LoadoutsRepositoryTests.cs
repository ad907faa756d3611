/*
 * Checks that LoadoutsRepository refuses a name that is already taken, on create and on rename,
 * with LoadoutNameConflictException, and that neither refusal changes the stored loadouts.
 */
using GG.Models.Exceptions;
using GG.Services.Loadouts;
using GG.Tests.Database;

namespace GG.Tests.Services;

public class LoadoutsRepositoryTests
{
    [Fact]
    public void ATakenNameIsReportedAsLoadoutNameConflict()
    {
        using var database = new TestDatabase();
        var repository = new LoadoutsRepository(database.ScopeFactory, TimeProvider.System);
        repository.CreateLoadout("Desktop");
        var other = repository.CreateLoadout("Game");

        Assert.Throws<LoadoutNameConflictException>(() => repository.CreateLoadout("Desktop"));
        Assert.Throws<LoadoutNameConflictException>(() => repository.UpdateLoadoutName(other, "Desktop"));
        // The names are ordered first, so the check does not depend on the order the repository
        // returns them in.
        Assert.Equal(["Desktop", "Game"], repository.GetAllLoadouts().Select(l => l.Name).Order());
    }
}
