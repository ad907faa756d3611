/*
 * Records and queries whether named content has been viewed, passing each name to the repository
 * and stamping each view with the current UTC time. The batch methods loop over the single-name
 * methods, so every name costs its own repository call and transaction.
 */
using System;
using System.Collections.Generic;

namespace GG.Services.ContentViewHistory;

public class ContentViewHistoryService : IContentViewHistoryService
{
    private readonly IContentViewHistoryRepository _repository;

    public ContentViewHistoryService(IContentViewHistoryRepository repository)
    {
        _repository = repository ?? throw new ArgumentNullException(nameof(repository));
    }

    public bool HasContentBeenViewed(string contentName)
    {
        return _repository.Exists(contentName);
    }

    public void SetContentViewed(string contentName)
    {
        _repository.Upsert(contentName, DateTimeOffset.UtcNow);
    }

    /// <summary>
    /// For example, ["a","b"] where only "a" was viewed gives (["a"], false). A null or empty input
    /// gives an empty list and true, because no name was found unviewed.
    /// </summary>
    public (IList<string> viewedContent, bool allHaveBeenViewed) HasMultipleContentBeenViewed(IEnumerable<string> contentNames)
    {
        List<string> viewedContent = [];
        bool allHaveBeenViewed = true;

        if (contentNames == null)
        {
            return (viewedContent, allHaveBeenViewed);
        }

        foreach (var contentName in contentNames)
        {
            var hasBeenViewed = HasContentBeenViewed(contentName);

            if (hasBeenViewed)
            {
                viewedContent.Add(contentName);
            }

            // After any unviewed name the flag stays false, but the loop keeps going so the viewed
            // list is still complete.
            allHaveBeenViewed &= hasBeenViewed;
        }
        return (viewedContent, allHaveBeenViewed);
    }

    public void SetMultipleContentViewed(IEnumerable<string> contentNames)
    {
        if (contentNames == null)
        {
            return;
        }

        foreach (var contentName in contentNames)
        {
            // Each name is saved in its own transaction. If a call throws partway through, the
            // names before it stay recorded.
            SetContentViewed(contentName);
        }
    }
}
