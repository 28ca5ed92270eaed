/*
 * Contract a provider implements for creating and acting on content. Items are identified in three
 * ways across its members: a MinevioObjectId, a uri, or an itemType number together with an
 * itemId.
 */
using System;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Interfaces
{
    /// <summary>
    /// Discussions, comments, messages and their likes, answers and outcomes at a service provider.
    /// Calls with a callback answer on a worker thread; the others block.
    /// </summary>
    public interface IContentService
    {
        /// <summary>
        /// Blocks and returns the id of the created item.
        /// </summary>
        MinevioObjectId CreateItem(BaseItemProperties itemProperties, IOperationHandle operationHandle);

        bool IsMentionsSuppported();

        void UpdateDiscussionCategoriesTags(MinevioObjectId discussionId, MinevioCategory[] categories, string[] tags, IOperationHandle operationHandle);

        void PostStatusUpdate(string html, MinevioContainer place);

        MinevioObjectId SendDirectMessage(MinevioObjectId[] recipientIds, string html);

        void MarkItemAsRead(string uri, bool read, Action<Exception> callback);

        /// <summary>
        /// Delivers the item's preview as a JsonObject, together with an Exception, in a single
        /// callback.
        /// </summary>
        void GetItemPreviewData(int itemType, long itemId, bool includeComments, bool markAsRead, Action<JsonObject, Exception> callback, IOperationHandle operationHandle);

        void LikeObject(int itemType, long itemId, bool like, Action<Exception> callback);

        void GetUsersLiked(int itemType, long itemId, Action<JsonObject, Exception> callback);

        /// <summary>
        /// Unlike the members around it, this one takes the item type as a string rather than an
        /// int.
        /// </summary>
        void MarkAnswer(long commentId, string itemType, bool mark, Action<Exception> callback);

        void StopActivity(int itemType, long itemId, Action<Exception> callback);

        /// <summary>
        /// isComment tells whether objectId refers to a comment. The outcome itself is described by
        /// outcomeType, note and userIds.
        /// </summary>
        void CreateOutcome(MinevioObjectId objectId, bool isComment, OutcomeTypes outcomeType, string note, long[] userIds, string shareMessage, string updatedUrl, Action<Exception> callback);

        void CreateOutcomeSuccessor(long outcomeId, OutcomeTypes outcomeType, string note, long[] userIds, string shareMessage, Action<Exception> callback);

        void RemoveOutcome(long outcomeId, Action<Exception> callback);

        void UpdateOutcomeParticipants(long outcomeId, long[] userIds, Action<Exception> callback);
    }
}
