using System;
using System.Collections.Generic;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Interfaces
{
    /// <summary>
    /// The activity streams of a service provider; answers {"list": [...], "links": {"next": "...?before=..."}} on a worker thread.
    /// </summary>
    public interface IStreamsService
    {
        void GetInboxStream(bool unreadOnly, StreamTypeFilter filter, long personId, string before, string after, int count, IOperationHandle operationHandle,
                            Action<JsonObject, Exception> callback);

        void GetCustomStream(int streamId, string before, int count, IOperationHandle operationHandle, Action<JsonObject, Exception> callback);

        void GetPersonStreams(long personId, Action<List<UserStream>, Exception> callback);

        void MarkAllInboxItemsAsRead(Action<Exception> callback);
    }
}
