/*
 * Declares the mail item as a dispatch-only COM interface, so every call goes through IDispatch by
 * the DispId on the member and its accessors. Member order here therefore carries no meaning, but
 * each id must match the mail client's own member. Inheriting IItemEventsEvent puts the
 * AttachmentAdd and BeforeSend events on the same wrapper type. Members with only a getter are
 * read-only through this interface.
 */
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
    /// <summary>
    /// A mail message (the members the add-in uses), bound late through the dispatch ids of the mail client's _MailItem.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("00063034-0000-0000-C000-000000000046")]
    public interface IMailItem : IItemEventsEvent
    {
        [DispId(61450)]
        OlObjectClass Class { [DispId(61450)] get; }

        /// <summary>
        /// Attachments, PropertyAccessor and Recipients return further COM objects typed by this
        /// assembly's interfaces, not plain values.
        /// </summary>
        [DispId(63509)]
        IAttachments Attachments { [DispId(63509)] get; }

        [DispId(64077)]
        OlDownloadState DownloadState { [DispId(64077)] get; }

        [DispId(61470)]
        string EntryID { [DispId(61470)] get; }

        [DispId(62468)]
        string HTMLBody { [DispId(62468)] get; [DispId(62468)] set; }

        /// <summary>
        /// Settable, unlike Class, which is read-only.
        /// </summary>
        [DispId(26)]
        string MessageClass { [DispId(26)] get; [DispId(26)] set; }

        [DispId(64253)]
        IPropertyAccessor PropertyAccessor { [DispId(64253)] get; }

        [DispId(63508)]
        IRecipients Recipients { [DispId(63508)] get; }

        [DispId(80)]
        string ReplyRecipientNames { [DispId(80)] get; }

        [DispId(3125)]
        string SenderEmailAddress { [DispId(3125)] get; }

        [DispId(3098)]
        string SenderName { [DispId(3098)] get; }

        [DispId(62466)]
        bool Sent { [DispId(62466)] get; }

        [DispId(55)]
        string Subject { [DispId(55)] get; [DispId(55)] set; }

        [DispId(3588)]
        string To { [DispId(3588)] get; [DispId(3588)] set; }

        [DispId(34101)]
        string BillingInformation { [DispId(34101)] get; [DispId(34101)] set; }

        [DispId(37120)]
        string Body { [DispId(37120)] get; [DispId(37120)] set; }

        [DispId(64073)]
        OlBodyFormat BodyFormat { [DispId(64073)] get; [DispId(64073)] set; }

        [DispId(36865)]
        string Categories { [DispId(36865)] get; [DispId(36865)] set; }

        [DispId(3587)]
        string CC { [DispId(3587)] get; [DispId(3587)] set; }

        [DispId(34096)]
        string FlagRequest { [DispId(34096)] get; [DispId(34096)] set; }

        /// <summary>
        /// The client's OlFlagStatus as its number (0 none, 1 complete, 2 marked).
        /// </summary>
        [DispId(4240)]
        int FlagStatus { [DispId(4240)] get; [DispId(4240)] set; }

        [DispId(64522)]
        bool IsMarkedAsTask { [DispId(64522)] get; }

        [DispId(34076)]
        bool ReminderOverrideDefault { [DispId(34076)] get; [DispId(34076)] set; }

        [DispId(34078)]
        bool ReminderPlaySound { [DispId(34078)] get; [DispId(34078)] set; }

        [DispId(34051)]
        bool ReminderSet { [DispId(34051)] get; [DispId(34051)] set; }

        [DispId(34079)]
        string ReminderSoundFile { [DispId(34079)] get; [DispId(34079)] set; }

        /// <summary>
        /// DateTime members are marshaled from the COM date type.
        /// </summary>
        [DispId(34050)]
        System.DateTime ReminderTime { [DispId(34050)] get; [DispId(34050)] set; }

        [DispId(33039)]
        System.DateTime TaskCompletedDate { [DispId(33039)] get; [DispId(33039)] set; }

        [DispId(33029)]
        System.DateTime TaskDueDate { [DispId(33029)] get; [DispId(33029)] set; }

        [DispId(33028)]
        System.DateTime TaskStartDate { [DispId(33028)] get; [DispId(33028)] set; }

        [DispId(64543)]
        string TaskSubject { [DispId(64543)] get; [DispId(64543)] set; }

        [DispId(34208)]
        System.DateTime ToDoTaskOrdinal { [DispId(34208)] get; [DispId(34208)] set; }

        [DispId(61468)]
        bool UnRead { [DispId(61468)] get; [DispId(61468)] set; }

        [DispId(64521)]
        void ClearTaskFlag();

        [DispId(64510)]
        void MarkAsTask([In] OlMarkInterval markInterval);

        [DispId(61512)]
        void Save();

        /// <summary>
        /// The optional argument is sent as a VARIANT; when it is left out in C#, Type.Missing is
        /// passed, which the client treats as an omitted argument.
        /// </summary>
        [DispId(61521)]
        void SaveAs([In] string path, [In, Optional, MarshalAs(UnmanagedType.Struct)] object type);

        /// <summary>
        /// Same optional VARIANT convention as SaveAs, here for modal.
        /// </summary>
        [DispId(61606)]
        void Display([In, Optional, MarshalAs(UnmanagedType.Struct)] object modal);
    }
}
