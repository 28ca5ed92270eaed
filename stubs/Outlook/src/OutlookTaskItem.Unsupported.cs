// Stands in for the mail client's object model: the members of OutlookTaskItem the add-in never calls.
using System;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    public sealed partial class OutlookTaskItem
    {
        /// <summary>
        /// Adding or removing a handler for either event throws here. Outlook lets add-ins attach
        /// to an item's AttachmentAdd and BeforeSend.
        /// </summary>
        event AttachmentAddEventHandler IItemEventsEvent.AttachmentAdd { add { throw NotSupported("AttachmentAdd"); } remove { throw NotSupported("AttachmentAdd"); } }
        event SendEventHandler IItemEventsEvent.BeforeSend { add { throw NotSupported("BeforeSend"); } remove { throw NotSupported("BeforeSend"); } }
        /// <summary>
        /// Even Application, Class and Session throw on a task item here, while Outlook answers
        /// them for every item. Code that checks an item's Class before casting therefore fails on
        /// tasks.
        /// </summary>
        IApplication ITaskItemInterface.Application { get { throw NotSupported("Application"); } }
        OlObjectClass ITaskItemInterface.Class { get { throw NotSupported("Class"); } }
        INameSpace ITaskItemInterface.Session { get { throw NotSupported("Session"); } }
        object ITaskItemInterface.Parent { get { throw NotSupported("Parent"); } }
        object ITaskItemInterface.Actions { get { throw NotSupported("Actions"); } }
        IAttachments ITaskItemInterface.Attachments { get { throw NotSupported("Attachments"); } }
        string ITaskItemInterface.BillingInformation { get { throw NotSupported("BillingInformation"); } set { throw NotSupported("BillingInformation"); } }
        string ITaskItemInterface.Categories { get { throw NotSupported("Categories"); } set { throw NotSupported("Categories"); } }
        string ITaskItemInterface.Companies { get { throw NotSupported("Companies"); } set { throw NotSupported("Companies"); } }
        string ITaskItemInterface.ConversationIndex { get { throw NotSupported("ConversationIndex"); } }
        string ITaskItemInterface.ConversationTopic { get { throw NotSupported("ConversationTopic"); } }
        DateTime ITaskItemInterface.CreationTime { get { throw NotSupported("CreationTime"); } }
        object ITaskItemInterface.FormDescription { get { throw NotSupported("FormDescription"); } }
        IInspector ITaskItemInterface.GetInspector { get { throw NotSupported("GetInspector"); } }
        OlImportance ITaskItemInterface.Importance { get { throw NotSupported("Importance"); } set { throw NotSupported("Importance"); } }
        DateTime ITaskItemInterface.LastModificationTime { get { throw NotSupported("LastModificationTime"); } }
        string ITaskItemInterface.Mileage { get { throw NotSupported("Mileage"); } set { throw NotSupported("Mileage"); } }
        bool ITaskItemInterface.NoAging { get { throw NotSupported("NoAging"); } set { throw NotSupported("NoAging"); } }
        int ITaskItemInterface.OutlookInternalVersion { get { throw NotSupported("OutlookInternalVersion"); } }
        string ITaskItemInterface.OutlookVersion { get { throw NotSupported("OutlookVersion"); } }
        bool ITaskItemInterface.Saved { get { throw NotSupported("Saved"); } }
        OlSensitivity ITaskItemInterface.Sensitivity { get { throw NotSupported("Sensitivity"); } set { throw NotSupported("Sensitivity"); } }
        int ITaskItemInterface.Size { get { throw NotSupported("Size"); } }
        bool ITaskItemInterface.UnRead { get { throw NotSupported("UnRead"); } set { throw NotSupported("UnRead"); } }
        IUserProperties ITaskItemInterface.UserProperties { get { throw NotSupported("UserProperties"); } }
        int ITaskItemInterface.ActualWork { get { throw NotSupported("ActualWork"); } set { throw NotSupported("ActualWork"); } }
        string ITaskItemInterface.CardData { get { throw NotSupported("CardData"); } set { throw NotSupported("CardData"); } }
        /// <summary>
        /// Reading or setting Complete, DueDate, StartDate, PercentComplete and the other task
        /// fields throws, so no task data can be read or written through this stub.
        /// </summary>
        bool ITaskItemInterface.Complete { get { throw NotSupported("Complete"); } set { throw NotSupported("Complete"); } }
        string ITaskItemInterface.Contacts { get { throw NotSupported("Contacts"); } set { throw NotSupported("Contacts"); } }
        string ITaskItemInterface.ContactNames { get { throw NotSupported("ContactNames"); } set { throw NotSupported("ContactNames"); } }
        DateTime ITaskItemInterface.DateCompleted { get { throw NotSupported("DateCompleted"); } set { throw NotSupported("DateCompleted"); } }
        short ITaskItemInterface.DelegationState { get { throw NotSupported("DelegationState"); } }
        string ITaskItemInterface.Delegator { get { throw NotSupported("Delegator"); } }
        DateTime ITaskItemInterface.DueDate { get { throw NotSupported("DueDate"); } set { throw NotSupported("DueDate"); } }
        bool ITaskItemInterface.IsRecurring { get { throw NotSupported("IsRecurring"); } }
        int ITaskItemInterface.Ordinal { get { throw NotSupported("Ordinal"); } set { throw NotSupported("Ordinal"); } }
        string ITaskItemInterface.Owner { get { throw NotSupported("Owner"); } set { throw NotSupported("Owner"); } }
        short ITaskItemInterface.Ownership { get { throw NotSupported("Ownership"); } }
        int ITaskItemInterface.PercentComplete { get { throw NotSupported("PercentComplete"); } set { throw NotSupported("PercentComplete"); } }
        IRecipients ITaskItemInterface.Recipients { get { throw NotSupported("Recipients"); } }
        DateTime ITaskItemInterface.ReminderTime { get { throw NotSupported("ReminderTime"); } set { throw NotSupported("ReminderTime"); } }
        bool ITaskItemInterface.ReminderOverrideDefault { get { throw NotSupported("ReminderOverrideDefault"); } set { throw NotSupported("ReminderOverrideDefault"); } }
        bool ITaskItemInterface.ReminderPlaySound { get { throw NotSupported("ReminderPlaySound"); } set { throw NotSupported("ReminderPlaySound"); } }
        bool ITaskItemInterface.ReminderSet { get { throw NotSupported("ReminderSet"); } set { throw NotSupported("ReminderSet"); } }
        string ITaskItemInterface.ReminderSoundFile { get { throw NotSupported("ReminderSoundFile"); } set { throw NotSupported("ReminderSoundFile"); } }
        short ITaskItemInterface.ResponseState { get { throw NotSupported("ResponseState"); } }
        string ITaskItemInterface.Role { get { throw NotSupported("Role"); } set { throw NotSupported("Role"); } }
        string ITaskItemInterface.SchedulePlusPriority { get { throw NotSupported("SchedulePlusPriority"); } set { throw NotSupported("SchedulePlusPriority"); } }
        DateTime ITaskItemInterface.StartDate { get { throw NotSupported("StartDate"); } set { throw NotSupported("StartDate"); } }
        string ITaskItemInterface.StatusOnCompletionRecipients { get { throw NotSupported("StatusOnCompletionRecipients"); } set { throw NotSupported("StatusOnCompletionRecipients"); } }
        string ITaskItemInterface.StatusUpdateRecipients { get { throw NotSupported("StatusUpdateRecipients"); } set { throw NotSupported("StatusUpdateRecipients"); } }
        bool ITaskItemInterface.TeamTask { get { throw NotSupported("TeamTask"); } set { throw NotSupported("TeamTask"); } }
        int ITaskItemInterface.TotalWork { get { throw NotSupported("TotalWork"); } set { throw NotSupported("TotalWork"); } }
        object ITaskItemInterface.Links { get { throw NotSupported("Links"); } }
        OlDownloadState ITaskItemInterface.DownloadState { get { throw NotSupported("DownloadState"); } }
        IItemProperties ITaskItemInterface.ItemProperties { get { throw NotSupported("ItemProperties"); } }
        int ITaskItemInterface.InternetCodepage { get { throw NotSupported("InternetCodepage"); } set { throw NotSupported("InternetCodepage"); } }
        short ITaskItemInterface.MarkForDownload { get { throw NotSupported("MarkForDownload"); } set { throw NotSupported("MarkForDownload"); } }
        bool ITaskItemInterface.IsConflict { get { throw NotSupported("IsConflict"); } }
        bool ITaskItemInterface.AutoResolvedWinner { get { throw NotSupported("AutoResolvedWinner"); } }
        object ITaskItemInterface.Conflicts { get { throw NotSupported("Conflicts"); } }
        IAccount ITaskItemInterface.SendUsingAccount { get { throw NotSupported("SendUsingAccount"); } set { throw NotSupported("SendUsingAccount"); } }
        DateTime ITaskItemInterface.ToDoTaskOrdinal { get { throw NotSupported("ToDoTaskOrdinal"); } set { throw NotSupported("ToDoTaskOrdinal"); } }
        string ITaskItemInterface.ConversationID { get { throw NotSupported("ConversationID"); } }
        object ITaskItemInterface.RTFBody { get { throw NotSupported("RTFBody"); } set { throw NotSupported("RTFBody"); } }
        /// <summary>
        /// Copy, Move, Assign, Send, MarkComplete and the other task methods below throw instead of
        /// acting.
        /// </summary>
        object ITaskItemInterface.Copy() { throw NotSupported("Copy"); }
        object ITaskItemInterface.Move(IMAPIFolder destFldr) { throw NotSupported("Move"); }
        void ITaskItemInterface.PrintOut() { throw NotSupported("PrintOut"); }
        void ITaskItemInterface.SaveAs(string path, object type) { throw NotSupported("SaveAs"); }
        ITaskItem ITaskItemInterface.Assign() { throw NotSupported("Assign"); }
        void ITaskItemInterface.CancelResponseState() { throw NotSupported("CancelResponseState"); }
        void ITaskItemInterface.ClearRecurrencePattern() { throw NotSupported("ClearRecurrencePattern"); }
        object ITaskItemInterface.GetRecurrencePattern() { throw NotSupported("GetRecurrencePattern"); }
        void ITaskItemInterface.MarkComplete() { throw NotSupported("MarkComplete"); }
        ITaskItem ITaskItemInterface.Respond(short response, object fNoUI, object fAdditionalTextDialog) { throw NotSupported("Respond"); }
        void ITaskItemInterface.Send() { throw NotSupported("Send"); }
        bool ITaskItemInterface.SkipRecurrence() { throw NotSupported("SkipRecurrence"); }
        object ITaskItemInterface.StatusReport() { throw NotSupported("StatusReport"); }
        void ITaskItemInterface.ShowCategoriesDialog() { throw NotSupported("ShowCategoriesDialog"); }
        object ITaskItemInterface.GetConversation() { throw NotSupported("GetConversation"); }
    }
}
