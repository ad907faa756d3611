/*
 * Declares listing pinnable tab models and updating one, which may yield null.
 */
namespace GG.Services.PinnableTab;

public interface IPinnableTabService
{
    IEnumerable<Models.PinnableTab.PinnableTab> GetPinnableTabs();

    Models.PinnableTab.PinnableTab? UpdatePinnableTab(Models.PinnableTab.PinnableTab pinnableTab);
}
