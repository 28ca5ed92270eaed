/*
 * Two contracts that the JView UI uses to act on a shown item. IJViewActions covers opening links,
 * selecting contacts, commenting, sharing, downloading, likes and outcomes. It also hands out the
 * service provider and an IProducteevInlineActions handler for editing tasks. That handler pairs
 * read-only busy flags with asynchronous field updates. Most operations report completion through
 * a callback rather than a return value.
 */
using System;
using System.Collections.Generic;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Utilities;
using EltaRel.Components.JView.JsonWrap;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Objects.Producteev;
using SolvaTra.Providers.Producteev;

namespace EltaRel.UI.JView
{
    public interface IJViewActions
    {
        IProducteevInlineActions ProducteevHandler { get;  }
        void ViewAsEmail();
        void ReloadData();

        void OpenItemLink(IJViewJson jViewItem, bool external = false);
        void OpenCommentLink(IJViewJson jViewItem, ICommentJson jViewComment);

        void SelectContact(IContactJson userData);
        /// <summary>
        /// jViewComment is optional and defaults to null, so callers may pass the item alone.
        /// </summary>
        void AddComment(IJViewJson jViewItem, ICommentJson jViewComment = null);
        void ShareItem(MinevioJViewJson jViewItem); 
        void NavigateShareItem(MinevioJViewJson jViewItem);
        void DownloadBinaryFile(MinevioJViewJson jViewItem);
        void StopFutureActivity(MinevioJViewJson jViewItem, Action<bool> callback);
        void MarkAnswer(MinevioCommentJson jViewComment, bool type, bool mark, Action<bool> callback);

        /// <summary>
        /// Likes take the raw JsonObject instead of a wrapper, and the callback receives a nullable
        /// bool, giving a third state besides true and false.
        /// </summary>
        void LikeItem(JsonObject jViewItem, bool like, Action<bool?> callback);
        void GetLikeContacts(JsonObject jViewItem, Action<ICollection<JsonObject>> callback);

        /// <summary>
        /// A new outcome is set from item and comment JsonObjects, while later calls address it by
        /// its long id or pass a whole Outcome.
        /// </summary>
        void SetOutcome(JsonObject jViewItem, JsonObject jViewComment, OutcomeTypes outcomeType, Action<bool> callback);
        void RemoveOutcome(long outcomeId, Action<bool> callback);
        void SetOutcomeSuccessor(long outcomeId, JsonObject jViewItem, bool isComment, OutcomeTypes outcomeType, Action<bool> callback);
        void UpdateOutCome(Outcome outcome, Action<bool> callback);
        IMinevioServiceProvider GetServiceProvider();
    }

    /// <summary>
    /// Inline task editing: add and remove pairs for labels, assignees and followers, subtask
    /// create, update and delete, and single-field updates.
    /// </summary>
    public interface IProducteevInlineActions
    {
        bool UpdatesPaused { get; }
        bool IsUpdating { get; }
        bool IsUpdatingStatus { get; }
        bool IsUpdatingTitle { get; }
        bool IsUpdatingPriority { get; }
        bool IsUpdatingSchedule { get; }
        bool IsUpdatingRepeat { get; }
        bool IsRunningAssigneesRequests { get; }
        bool IsRunningFollowersRequests { get; }
        bool IsRunningLabelsRequests { get; }
        bool IsRunningSubtasksRequests { get; }

        void AddLabel(ProducteevLabel label, Action<bool> callback);
        void RemoveLabel(ProducteevLabel label, Action<bool> callback);

        void AddAssignee(ProducteevContact assignee, Action<bool> callback);
        void RemoveAssignee(ProducteevContact assignee, Action<bool> callback);

        void AddFollower(ProducteevContact follower, Action<bool> callback);
        void RemoveFollower(ProducteevContact follower, Action<bool> callback);

        /// <summary>
        /// Subtask calls deliver the resulting ProducteevSubtask through the callback instead of a
        /// bool.
        /// </summary>
        void CreateSubtask(string title, Action<ProducteevSubtask> callback);
        /// <summary>
        /// status is a nullable int, so a subtask can be retitled without passing a status.
        /// </summary>
        void UpdateSubtask(string subtaskId, string title, int? status, Action<ProducteevSubtask> callback);
        void DeleteSubtask(string subtaskId, Action<bool> callback);

        void UpdateTaskSchedule(TaskSchedule schedule, Action<bool> callback);
        void UpdateTaskRepeat(TaskRepeat repeatType, string repeatValue, Action<bool> callback);
        void UpdateTaskStatus(int status, Action<bool> callback);
        void UpdateTaskTitle(string title, Action<bool> callback);
        void UpdateTaskPriority(int priority, Action<bool> callback);

        void AddToCalendar();

        /// <summary>
        /// Returns its answer directly, unlike the callback-based update methods.
        /// </summary>
        bool ValidatePermissions(ProducteevTaskPermissions permissions);
    }
}
