// Stands in for the mail client's object model: the members of OutlookAppointmentItem the add-in never calls.
using System;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    public sealed partial class OutlookAppointmentItem
    {
        /// <summary>
        /// Every member in this part throws the exception NotSupported builds, naming the member.
        /// The client's AppointmentItem instead reads or sets these values and runs these methods,
        /// for example Start, End, Location and Copy.
        /// </summary>
        object IAppointmentItem.Parent { get { throw NotSupported("Parent"); } }
        object IAppointmentItem.Actions { get { throw NotSupported("Actions"); } }
        /// <summary>
        /// Attachments throws in this stub, unlike the client, whose AppointmentItem.Attachments
        /// returns the appointment's attachments collection.
        /// </summary>
        IAttachments IAppointmentItem.Attachments { get { throw NotSupported("Attachments"); } }
        string IAppointmentItem.Categories { get { throw NotSupported("Categories"); } set { throw NotSupported("Categories"); } }
        string IAppointmentItem.Companies { get { throw NotSupported("Companies"); } set { throw NotSupported("Companies"); } }
        string IAppointmentItem.ConversationIndex { get { throw NotSupported("ConversationIndex"); } }
        string IAppointmentItem.ConversationTopic { get { throw NotSupported("ConversationTopic"); } }
        DateTime IAppointmentItem.CreationTime { get { throw NotSupported("CreationTime"); } }
        object IAppointmentItem.FormDescription { get { throw NotSupported("FormDescription"); } }
        IInspector IAppointmentItem.GetInspector { get { throw NotSupported("GetInspector"); } }
        OlImportance IAppointmentItem.Importance { get { throw NotSupported("Importance"); } set { throw NotSupported("Importance"); } }
        DateTime IAppointmentItem.LastModificationTime { get { throw NotSupported("LastModificationTime"); } }
        string IAppointmentItem.Mileage { get { throw NotSupported("Mileage"); } set { throw NotSupported("Mileage"); } }
        bool IAppointmentItem.NoAging { get { throw NotSupported("NoAging"); } set { throw NotSupported("NoAging"); } }
        int IAppointmentItem.OutlookInternalVersion { get { throw NotSupported("OutlookInternalVersion"); } }
        string IAppointmentItem.OutlookVersion { get { throw NotSupported("OutlookVersion"); } }
        bool IAppointmentItem.Saved { get { throw NotSupported("Saved"); } }
        OlSensitivity IAppointmentItem.Sensitivity { get { throw NotSupported("Sensitivity"); } set { throw NotSupported("Sensitivity"); } }
        int IAppointmentItem.Size { get { throw NotSupported("Size"); } }
        bool IAppointmentItem.UnRead { get { throw NotSupported("UnRead"); } set { throw NotSupported("UnRead"); } }
        IUserProperties IAppointmentItem.UserProperties { get { throw NotSupported("UserProperties"); } }
        bool IAppointmentItem.AllDayEvent { get { throw NotSupported("AllDayEvent"); } set { throw NotSupported("AllDayEvent"); } }
        int IAppointmentItem.BusyStatus { get { throw NotSupported("BusyStatus"); } set { throw NotSupported("BusyStatus"); } }
        int IAppointmentItem.Duration { get { throw NotSupported("Duration"); } set { throw NotSupported("Duration"); } }
        DateTime IAppointmentItem.End { get { throw NotSupported("End"); } set { throw NotSupported("End"); } }
        bool IAppointmentItem.IsOnlineMeeting { get { throw NotSupported("IsOnlineMeeting"); } set { throw NotSupported("IsOnlineMeeting"); } }
        bool IAppointmentItem.IsRecurring { get { throw NotSupported("IsRecurring"); } }
        string IAppointmentItem.Location { get { throw NotSupported("Location"); } set { throw NotSupported("Location"); } }
        int IAppointmentItem.MeetingStatus { get { throw NotSupported("MeetingStatus"); } set { throw NotSupported("MeetingStatus"); } }
        bool IAppointmentItem.NetMeetingAutoStart { get { throw NotSupported("NetMeetingAutoStart"); } set { throw NotSupported("NetMeetingAutoStart"); } }
        string IAppointmentItem.NetMeetingOrganizerAlias { get { throw NotSupported("NetMeetingOrganizerAlias"); } set { throw NotSupported("NetMeetingOrganizerAlias"); } }
        string IAppointmentItem.NetMeetingServer { get { throw NotSupported("NetMeetingServer"); } set { throw NotSupported("NetMeetingServer"); } }
        int IAppointmentItem.NetMeetingType { get { throw NotSupported("NetMeetingType"); } set { throw NotSupported("NetMeetingType"); } }
        string IAppointmentItem.OptionalAttendees { get { throw NotSupported("OptionalAttendees"); } set { throw NotSupported("OptionalAttendees"); } }
        string IAppointmentItem.Organizer { get { throw NotSupported("Organizer"); } }
        IRecipients IAppointmentItem.Recipients { get { throw NotSupported("Recipients"); } }
        int IAppointmentItem.RecurrenceState { get { throw NotSupported("RecurrenceState"); } }
        int IAppointmentItem.ReminderMinutesBeforeStart { get { throw NotSupported("ReminderMinutesBeforeStart"); } set { throw NotSupported("ReminderMinutesBeforeStart"); } }
        bool IAppointmentItem.ReminderOverrideDefault { get { throw NotSupported("ReminderOverrideDefault"); } set { throw NotSupported("ReminderOverrideDefault"); } }
        bool IAppointmentItem.ReminderPlaySound { get { throw NotSupported("ReminderPlaySound"); } set { throw NotSupported("ReminderPlaySound"); } }
        bool IAppointmentItem.ReminderSet { get { throw NotSupported("ReminderSet"); } set { throw NotSupported("ReminderSet"); } }
        string IAppointmentItem.ReminderSoundFile { get { throw NotSupported("ReminderSoundFile"); } set { throw NotSupported("ReminderSoundFile"); } }
        DateTime IAppointmentItem.ReplyTime { get { throw NotSupported("ReplyTime"); } set { throw NotSupported("ReplyTime"); } }
        string IAppointmentItem.RequiredAttendees { get { throw NotSupported("RequiredAttendees"); } set { throw NotSupported("RequiredAttendees"); } }
        string IAppointmentItem.Resources { get { throw NotSupported("Resources"); } set { throw NotSupported("Resources"); } }
        bool IAppointmentItem.ResponseRequested { get { throw NotSupported("ResponseRequested"); } set { throw NotSupported("ResponseRequested"); } }
        int IAppointmentItem.ResponseStatus { get { throw NotSupported("ResponseStatus"); } }
        DateTime IAppointmentItem.Start { get { throw NotSupported("Start"); } set { throw NotSupported("Start"); } }
        string IAppointmentItem.NetMeetingDocPathName { get { throw NotSupported("NetMeetingDocPathName"); } set { throw NotSupported("NetMeetingDocPathName"); } }
        string IAppointmentItem.NetShowURL { get { throw NotSupported("NetShowURL"); } set { throw NotSupported("NetShowURL"); } }
        object IAppointmentItem.Links { get { throw NotSupported("Links"); } }
        bool IAppointmentItem.ConferenceServerAllowExternal { get { throw NotSupported("ConferenceServerAllowExternal"); } set { throw NotSupported("ConferenceServerAllowExternal"); } }
        string IAppointmentItem.ConferenceServerPassword { get { throw NotSupported("ConferenceServerPassword"); } set { throw NotSupported("ConferenceServerPassword"); } }
        IItemProperties IAppointmentItem.ItemProperties { get { throw NotSupported("ItemProperties"); } }
        OlDownloadState IAppointmentItem.DownloadState { get { throw NotSupported("DownloadState"); } }
        int IAppointmentItem.InternetCodepage { get { throw NotSupported("InternetCodepage"); } set { throw NotSupported("InternetCodepage"); } }
        int IAppointmentItem.MarkForDownload { get { throw NotSupported("MarkForDownload"); } set { throw NotSupported("MarkForDownload"); } }
        bool IAppointmentItem.IsConflict { get { throw NotSupported("IsConflict"); } }
        string IAppointmentItem.MeetingWorkspaceURL { get { throw NotSupported("MeetingWorkspaceURL"); } }
        bool IAppointmentItem.AutoResolvedWinner { get { throw NotSupported("AutoResolvedWinner"); } }
        object IAppointmentItem.Conflicts { get { throw NotSupported("Conflicts"); } }
        IPropertyAccessor IAppointmentItem.PropertyAccessor { get { throw NotSupported("PropertyAccessor"); } }
        IAccount IAppointmentItem.SendUsingAccount { get { throw NotSupported("SendUsingAccount"); } set { throw NotSupported("SendUsingAccount"); } }
        string IAppointmentItem.GlobalAppointmentID { get { throw NotSupported("GlobalAppointmentID"); } }
        bool IAppointmentItem.ForceUpdateToAllAttendees { get { throw NotSupported("ForceUpdateToAllAttendees"); } set { throw NotSupported("ForceUpdateToAllAttendees"); } }
        DateTime IAppointmentItem.StartUTC { get { throw NotSupported("StartUTC"); } set { throw NotSupported("StartUTC"); } }
        DateTime IAppointmentItem.EndUTC { get { throw NotSupported("EndUTC"); } set { throw NotSupported("EndUTC"); } }
        DateTime IAppointmentItem.StartInStartTimeZone { get { throw NotSupported("StartInStartTimeZone"); } set { throw NotSupported("StartInStartTimeZone"); } }
        DateTime IAppointmentItem.EndInEndTimeZone { get { throw NotSupported("EndInEndTimeZone"); } set { throw NotSupported("EndInEndTimeZone"); } }
        object IAppointmentItem.StartTimeZone { get { throw NotSupported("StartTimeZone"); } set { throw NotSupported("StartTimeZone"); } }
        object IAppointmentItem.EndTimeZone { get { throw NotSupported("EndTimeZone"); } set { throw NotSupported("EndTimeZone"); } }
        object IAppointmentItem.Copy() { throw NotSupported("Copy"); }
        object IAppointmentItem.Move(IMAPIFolder destFldr) { throw NotSupported("Move"); }
        void IAppointmentItem.PrintOut() { throw NotSupported("PrintOut"); }
        void IAppointmentItem.SaveAs(string path, object type) { throw NotSupported("SaveAs"); }
        void IAppointmentItem.ClearRecurrencePattern() { throw NotSupported("ClearRecurrencePattern"); }
        IMailItem IAppointmentItem.ForwardAsVcal() { throw NotSupported("ForwardAsVcal"); }
        object IAppointmentItem.GetRecurrencePattern() { throw NotSupported("GetRecurrencePattern"); }
        IMeetingItem IAppointmentItem.Respond(int response, object fNoUI, object fAdditionalTextDialog) { throw NotSupported("Respond"); }
        /// <summary>
        /// Send throws here, whereas the client's AppointmentItem.Send sends the meeting request to
        /// its attendees.
        /// </summary>
        void IAppointmentItem.Send() { throw NotSupported("Send"); }
        void IAppointmentItem.ShowCategoriesDialog() { throw NotSupported("ShowCategoriesDialog"); }
    }
}
