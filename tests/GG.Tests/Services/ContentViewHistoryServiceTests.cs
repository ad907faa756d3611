using GG.Services.ContentViewHistory;
using GG.Tests.Database;

namespace GG.Tests.Services;

public class ContentViewHistoryServiceTests
{
    [Fact]
    public void ViewedContentIsStoredAndReadBack()
    {
        using var database = new TestDatabase();
        var service = new ContentViewHistoryService(new ContentViewHistoryRepository(database.ScopeFactory));

        Assert.False(service.HasContentBeenViewed("news-1"));
        service.SetMultipleContentViewed(["news-1", "news-2"]);
        service.SetContentViewed("news-1");

        Assert.True(service.HasContentBeenViewed("news-1"));
        var (viewed, allViewed) = service.HasMultipleContentBeenViewed(["news-1", "news-3", "news-2"]);
        Assert.Equal(["news-1", "news-2"], viewed);
        Assert.False(allViewed);
    }
}
