/*
 * Declares reading pinnable tab entities, all or one by name, which may be null, and writing one
 * back.
 */
using GG.Database.Entities;

namespace GG.Services.PinnableTab;

public interface IPinnableTabRepository
{
    IEnumerable<PinnableTabEntity> GetPinnableTabs();

    PinnableTabEntity? GetPinnableTabByName(string name);

    void UpdatePinnableTab(PinnableTabEntity pinnableTabEntity);
}
