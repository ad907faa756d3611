using System.Collections.Generic;

namespace GG.Services.ContentViewHistory;

/// <summary>
/// The multi-item check returns the viewed names plus a flag that is true when every name has been viewed.
/// </summary>
public interface IContentViewHistoryService
{
    bool HasContentBeenViewed(string contentName);

    void SetContentViewed(string contentName);

    (IList<string> viewedContent, bool allHaveBeenViewed) HasMultipleContentBeenViewed(
        IEnumerable<string> contentNames);

    void SetMultipleContentViewed(IEnumerable<string> contentNames);
}
