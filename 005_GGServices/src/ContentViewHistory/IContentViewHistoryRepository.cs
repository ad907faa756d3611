/*
 * Declares an existence check by content name and an upsert of that content's last-seen timestamp.
 */
using System;

namespace GG.Services.ContentViewHistory;

public interface IContentViewHistoryRepository
{
    bool Exists(string name);

    void Upsert(string name, DateTimeOffset lastSeenTimestamp);
}
