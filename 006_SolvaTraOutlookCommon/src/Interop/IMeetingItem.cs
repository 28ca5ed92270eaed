/*
 * Declares a managed view of a COM meeting item that .NET code calls through a runtime callable
 * wrapper. Casting a COM object to IMeetingItem makes the runtime query for the interface ID in
 * the Guid attribute. Each call then goes through the vtable slot given by the member's place in
 * the declaration order, and the DispId gives the matching late-bound ID. Many members return
 * other interop interfaces from this namespace, such as INameSpace for Session, so calls chain
 * from one wrapper to the next. Nothing is stored on the managed side, so every read or write
 * reaches the COM object.
 */
using System;
using System.Runtime.InteropServices;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Outlook.Common.Interop
{
    /// <summary>
    /// With no InterfaceType attribute, a ComImport interface is treated as dual, so its slots
    /// follow the seven IUnknown and IDispatch methods in declaration order. Inserting, removing or
    /// reordering any member shifts every later slot and sends calls to the wrong method.
    /// </summary>
    [Guid("00063062-0000-0000-C000-000000000046")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    [ComImport]
    public interface IMeetingItem
    {
        /// <summary>
        /// These first four members also open INameSpace and both navigation interfaces, with the
        /// same dispatch IDs.
        /// </summary>
        [DispId(61440)]
        IApplication Application { [DispId(61440)] get; }
        [DispId(61450)]
        OlObjectClass Class { [DispId(61450)] get; }
        [DispId(61451)]
        INameSpace Session { [DispId(61451)] get; }
        [DispId(61441)]
        object Parent { [DispId(61441)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(63511)]
        object Actions { [DispId(63511)] get; }
        [DispId(63509)]
        IAttachments Attachments { [DispId(63509)] get; }

        [DispId(34101)]
        string BillingInformation { [DispId(34101)] get; [DispId(34101)] [param: In] set; }

        [DispId(37120)]
        string Body { [DispId(37120)] get; [DispId(37120)] [param: In] set; }

        [DispId(36865)]
        string Categories { [DispId(36865)] get; [DispId(36865)] [param: In] set; }

        [DispId(34107)]
        string Companies { [DispId(34107)] get; [DispId(34107)] [param: In] set; }

        [DispId(113)]
        string ConversationIndex { [DispId(113)] get; }
        [DispId(112)]
        string ConversationTopic { [DispId(112)] get; }
        [DispId(12295)]
        DateTime CreationTime { [DispId(12295)] get; }
        [DispId(61470)]
        string EntryID { [DispId(61470)] get; }
        [DispId(61589)]
        object FormDescription { [DispId(61589)] get; }
        [DispId(61502)]
        IInspector GetInspector { [DispId(61502)] get; }

        [DispId(23)]
        OlImportance Importance { [DispId(23)] get; [DispId(23)] [param: In] set; }

        [DispId(12296)]
        DateTime LastModificationTime { [DispId(12296)] get; }
        [DispId(61696)]
        object MAPIOBJECT { [return: MarshalAs(UnmanagedType.IUnknown)] [DispId(61696), TypeLibFunc((short)64)] get; }
        [DispId(26)]
        string MessageClass { [DispId(26)] get; [DispId(26)] [param: In] set; }
        [DispId(34100)]
        string Mileage { [DispId(34100)] get; [DispId(34100)] [param: In] set; }
        [DispId(34062)]
        bool NoAging { [DispId(34062)] get; [DispId(34062)] [param: In] set; }
        [DispId(34130)]
        int OutlookInternalVersion { [DispId(34130)] get; }
        [DispId(34132)]
        string OutlookVersion { [DispId(34132)] get; }
        [DispId(61603)]
        bool Saved { [DispId(61603)] get; }
        [DispId(54)]
        OlSensitivity Sensitivity { [DispId(54)] get; [DispId(54)] [param: In] set; }
        [DispId(3592)]
        int Size { [DispId(3592)] get; }
        [DispId(55)]
        string Subject { [DispId(55)] get; [DispId(55)] [param: In] set; }
        [DispId(61468)]
        bool UnRead { [DispId(61468)] get; [DispId(61468)] [param: In] set; }
        [DispId(63510)]
        IUserProperties UserProperties { [DispId(63510)] get; }

        [DispId(61475)]
        void Close([In] OlInspectorClose saveMode);

        [DispId(61490)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object Copy();

        [DispId(61514)]
        void Delete();

        [DispId(61606)]
        void Display([In, Optional, MarshalAs(UnmanagedType.Struct)] object modal);

        [DispId(61492)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object Move([In] IMAPIFolder destFldr);

        [DispId(61491)]
        void PrintOut();

        [DispId(61512)]
        void Save();

        [DispId(61521)]
        void SaveAs([In] string path, [In, MarshalAs(UnmanagedType.Struct), Optional] object type);

        [DispId(5)]
        bool AutoForwarded { [DispId(5)] get; [DispId(5)] [param: In] set; }

        [DispId(15)]
        DateTime DeferredDeliveryTime { [DispId(15)] get; [DispId(15)] [param: In] set; }

        [DispId(3585)]
        bool DeleteAfterSubmit { [DispId(3585)] get; [DispId(3585)] [param: In] set; }

        [DispId(21)]
        DateTime ExpiryTime { [DispId(21)] get; [DispId(21)] [param: In] set; }

        [DispId(48)]
        DateTime FlagDueBy { [DispId(48), TypeLibFunc((short)64)] get; [DispId(48), TypeLibFunc((short)64)] [param: In] set; }

        [DispId(34096)]
        string FlagRequest { [DispId(34096), TypeLibFunc((short)64)] get; [DispId(34096), TypeLibFunc((short)64)] [param: In] set; }
        [DispId(4240)]
        int FlagStatus { [DispId(4240), TypeLibFunc((short)64)] get; [DispId(4240), TypeLibFunc((short)64)] [param: In] set; }
        [DispId(35)]
        bool OriginatorDeliveryReportRequested { [DispId(35)] get; [DispId(35)] [param: In] set; }

        [DispId(3590)]
        DateTime ReceivedTime { [DispId(3590)] get; [DispId(3590)] [param: In] set; }
        
        [DispId(63508)]
        IRecipients Recipients { [DispId(63508)] get; }

        [DispId(34051)]
        bool ReminderSet { [DispId(34051)] get; [DispId(34051)] [param: In] set; }
        [DispId(34050)]
        DateTime ReminderTime { [DispId(34050)] get; [DispId(34050)] [param: In] set; }
        [DispId(61459)]
        IRecipients ReplyRecipients { [DispId(61459)] get; }
        [DispId(62465)]
        IMAPIFolder SaveSentMessageFolder { [DispId(62465)] get; [DispId(62465)] [param: In] set; }

        [DispId(3098)]
        string SenderName { [DispId(3098)] get; }

        [DispId(62466)]
        bool Sent { [DispId(62466)] get; }

        [DispId(57)]
        DateTime SentOn { [DispId(57)] get; }

        [DispId(62467)]
        bool Submitted { [DispId(62467)] get; }

        [DispId(63507)]
        IMeetingItem Forward();

        [DispId(63328)]
        IAppointmentItem GetAssociatedAppointment([In] bool addToCalendar);

        [DispId(63504)]
        IMailItem Reply();

        [DispId(63505)]
        IMailItem ReplyAll();

        [DispId(61557)]
        void Send();
        [DispId(62469)]
        object Links { [DispId(62469)] get; }
        [DispId(64077)]
        OlDownloadState DownloadState { [DispId(64077)] get; }

        [DispId(64011)]
        void ShowCategoriesDialog();

        [DispId(64009)]
        IItemProperties ItemProperties { [DispId(64009)] get; }
        [DispId(34161)]
        int MarkForDownload { [DispId(34161)] get; [DispId(34161)] [param: In] set; }
        [DispId(64164)]
        bool IsConflict { [DispId(64164)] get; }
        [DispId(33289)]
        string MeetingWorkspaceURL { [DispId(33289)] get; }
        [DispId(64204)]
        OlFlagIcon FlagIcon { [DispId(64204), TypeLibFunc((short)64)] get; [DispId(64204), TypeLibFunc((short)64)] [param: In] set; }
        [DispId(64186)]
        bool AutoResolvedWinner { [DispId(64186)] get; }
        [DispId(64187)]
        object Conflicts { [DispId(64187)] get; }
        [DispId(3103)]
        string SenderEmailAddress { [DispId(3103)] get; }
        [DispId(3102)]
        string SenderEmailType { [DispId(3102)] get; }
        [DispId(64253)]
        IPropertyAccessor PropertyAccessor { [DispId(64253)] get; }
    }
}
