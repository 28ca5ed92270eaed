// Stands in for the mail client's object model: the members of OutlookPostItem the add-in never calls.
using System;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    public sealed partial class OutlookPostItem
    {
        /// <summary>
        /// Each member in this part throws the exception NotSupported gives, named after the
        /// member, where Outlook's post item implements it. That includes Parent, which Outlook
        /// answers with the item's container.
        /// </summary>
        object IPostItemInterface.Parent { get { throw NotSupported("Parent"); } }
        object IPostItemInterface.Actions { get { throw NotSupported("Actions"); } }
        string IPostItemInterface.Companies { get { throw NotSupported("Companies"); } set { throw NotSupported("Companies"); } }
        object IPostItemInterface.FormDescription { get { throw NotSupported("FormDescription"); } }
        OlImportance IPostItemInterface.Importance { get { throw NotSupported("Importance"); } set { throw NotSupported("Importance"); } }
        string IPostItemInterface.Mileage { get { throw NotSupported("Mileage"); } set { throw NotSupported("Mileage"); } }
        bool IPostItemInterface.NoAging { get { throw NotSupported("NoAging"); } set { throw NotSupported("NoAging"); } }
        int IPostItemInterface.OutlookInternalVersion { get { throw NotSupported("OutlookInternalVersion"); } }
        string IPostItemInterface.OutlookVersion { get { throw NotSupported("OutlookVersion"); } }
        OlSensitivity IPostItemInterface.Sensitivity { get { throw NotSupported("Sensitivity"); } set { throw NotSupported("Sensitivity"); } }
        int IPostItemInterface.Size { get { throw NotSupported("Size"); } }
        DateTime IPostItemInterface.ExpiryTime { get { throw NotSupported("ExpiryTime"); } set { throw NotSupported("ExpiryTime"); } }
        DateTime IPostItemInterface.SentOn { get { throw NotSupported("SentOn"); } }
        object IPostItemInterface.Links { get { throw NotSupported("Links"); } }
        IItemProperties IPostItemInterface.ItemProperties { get { throw NotSupported("ItemProperties"); } }
        int IPostItemInterface.InternetCodepage { get { throw NotSupported("InternetCodepage"); } set { throw NotSupported("InternetCodepage"); } }
        int IPostItemInterface.MarkForDownload { get { throw NotSupported("MarkForDownload"); } set { throw NotSupported("MarkForDownload"); } }
        bool IPostItemInterface.IsConflict { get { throw NotSupported("IsConflict"); } }
        bool IPostItemInterface.AutoResolvedWinner { get { throw NotSupported("AutoResolvedWinner"); } }
        object IPostItemInterface.Conflicts { get { throw NotSupported("Conflicts"); } }
        string IPostItemInterface.SenderEmailType { get { throw NotSupported("SenderEmailType"); } }
        string IPostItemInterface.TaskSubject { get { throw NotSupported("TaskSubject"); } set { throw NotSupported("TaskSubject"); } }
        DateTime IPostItemInterface.TaskDueDate { get { throw NotSupported("TaskDueDate"); } set { throw NotSupported("TaskDueDate"); } }
        DateTime IPostItemInterface.TaskStartDate { get { throw NotSupported("TaskStartDate"); } set { throw NotSupported("TaskStartDate"); } }
        DateTime IPostItemInterface.TaskCompletedDate { get { throw NotSupported("TaskCompletedDate"); } set { throw NotSupported("TaskCompletedDate"); } }
        DateTime IPostItemInterface.ToDoTaskOrdinal { get { throw NotSupported("ToDoTaskOrdinal"); } set { throw NotSupported("ToDoTaskOrdinal"); } }
        bool IPostItemInterface.ReminderOverrideDefault { get { throw NotSupported("ReminderOverrideDefault"); } set { throw NotSupported("ReminderOverrideDefault"); } }
        bool IPostItemInterface.ReminderPlaySound { get { throw NotSupported("ReminderPlaySound"); } set { throw NotSupported("ReminderPlaySound"); } }
        bool IPostItemInterface.ReminderSet { get { throw NotSupported("ReminderSet"); } set { throw NotSupported("ReminderSet"); } }
        string IPostItemInterface.ReminderSoundFile { get { throw NotSupported("ReminderSoundFile"); } set { throw NotSupported("ReminderSoundFile"); } }
        DateTime IPostItemInterface.ReminderTime { get { throw NotSupported("ReminderTime"); } set { throw NotSupported("ReminderTime"); } }
        bool IPostItemInterface.IsMarkedAsTask { get { throw NotSupported("IsMarkedAsTask"); } }
        /// <summary>
        /// Copy, Move, Reply, Forward, Post and the other methods below throw rather than act.
        /// </summary>
        object IPostItemInterface.Copy() { throw NotSupported("Copy"); }
        object IPostItemInterface.Move(IMAPIFolder destFldr) { throw NotSupported("Move"); }
        void IPostItemInterface.PrintOut() { throw NotSupported("PrintOut"); }
        IMailItem IPostItemInterface.Forward() { throw NotSupported("Forward"); }
        void IPostItemInterface.Post() { throw NotSupported("Post"); }
        IMailItem IPostItemInterface.Reply() { throw NotSupported("Reply"); }
        void IPostItemInterface.ShowCategoriesDialog() { throw NotSupported("ShowCategoriesDialog"); }
        bool IPostItemInterface.SetACLs() { throw NotSupported("SetACLs"); }
        void IPostItemInterface.MarkAsTask(OlMarkInterval markInterval) { throw NotSupported("MarkAsTask"); }
        void IPostItemInterface.ClearTaskFlag() { throw NotSupported("ClearTaskFlag"); }
    }
}
