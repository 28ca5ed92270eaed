using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
    /// <summary>
    /// A mail message (the members the add-in uses), bound late through the dispatch ids of the mail client's _MailItem.
    /// </summary>
    [ComImport]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    [Guid("00063034-0000-0000-C000-000000000046")]
    public interface IMailItem
    {
        [DispId(61450)]
        OlObjectClass Class { [DispId(61450)] get; }

        [DispId(63509)]
        IAttachments Attachments { [DispId(63509)] get; }

        [DispId(64077)]
        OlDownloadState DownloadState { [DispId(64077)] get; }

        [DispId(61470)]
        string EntryID { [DispId(61470)] get; }

        [DispId(62468)]
        string HTMLBody { [DispId(62468)] get; [DispId(62468)] set; }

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

        [DispId(61606)]
        void Display([In, Optional, MarshalAs(UnmanagedType.Struct)] object modal);
    }
}
