/*
 * Declares the managed view of a COM task item, so .NET code can read and change its fields and
 * call its actions through the runtime's COM interop. ComImport and the fixed Guid mean the
 * runtime never implements this interface itself. A cast of a COM object to it asks that object
 * for the interface with this identifier, and each member call is then forwarded into that object.
 * The MarshalAs attributes decide how each value crosses the boundary, and the DispId values give
 * each member its dispatch identifier for late-bound callers.
 */
namespace SolvaTra.Outlook.Common.Interop
{
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;


    // CoClass: TaskItem

    [Guid("00063035-0000-0000-C000-000000000046")]
    [TypeLibType((short) 4160)]
    [ComImport]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface")]
    public interface ITaskItemInterface
    {
        // Properties
        [DispId(61440)]
        IApplication Application { [return: MarshalAs(UnmanagedType.Interface)] [DispId(61440)] get; }
        [DispId(61450)]
        OlObjectClass Class { [DispId(61450)] get; }
        [DispId(61451)]
        INameSpace Session { [return: MarshalAs(UnmanagedType.Interface)] [DispId(61451)] get; }
        /// <summary>
        /// Returned as IDispatch, so the container's concrete type is not fixed here and callers
        /// must test or cast the object before using it.
        /// </summary>
        [DispId(61441)]
        object Parent { [return: MarshalAs(UnmanagedType.IDispatch)] [DispId(61441)] get; }
        /// <summary>
        /// Declared as plain object with no MarshalAs, so the value comes across as a VARIANT and
        /// callers have to cast it to whatever interface they expect.
        /// </summary>
        [DispId(0xf817)]
        object Actions { [DispId(0xf817)] get; }
        [DispId(0xf815)]
        IAttachments Attachments { [return: MarshalAs(UnmanagedType.Interface)] [DispId(0xf815)] get; }
        /// <summary>
        /// The string travels as a BSTR in both directions, and the setter's In marks the value as
        /// input only, so nothing is copied back after the call.
        /// </summary>
        [DispId(0x8535)]
        string BillingInformation { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0x8535)] get; [DispId(0x8535)] [param: In][param: MarshalAs(UnmanagedType.BStr)] set;  }
        [DispId(0x9100)]
        string Body { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0x9100)] get; [DispId(0x9100)] [param: In][param: MarshalAs(UnmanagedType.BStr)] set;  }
        [DispId(0x9001)]
        string Categories { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0x9001)] get; [DispId(0x9001)] [param: In][param: MarshalAs(UnmanagedType.BStr)] set;  }
        [DispId(0x853b)]
        string Companies { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0x853b)] get; [DispId(0x853b)] [param: In][param: MarshalAs(UnmanagedType.BStr)] set;  }
        [DispId(0x71)]
        string ConversationIndex { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0x71)] get; }
        [DispId(0x70)]
        string ConversationTopic { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0x70)] get; }
        /// <summary>
        /// A DateTime on a COM interface is marshalled as an OLE Automation date, so precision
        /// finer than that format can hold is lost on the way through.
        /// </summary>
        [DispId(12295)]
        DateTime CreationTime { [DispId(12295)] get; }
        [DispId(61470)]
        string EntryID { [return: MarshalAs(UnmanagedType.BStr)] [DispId(61470)] get; }
        [DispId(61589)]
        object FormDescription { [DispId(61589)] get; }
        /// <summary>
        /// Declared as a read-only property despite its verb-like name, so every read is a fresh
        /// call into the COM object rather than a cached value.
        /// </summary>
        [DispId(61502)]
        IInspector GetInspector { [return: MarshalAs(UnmanagedType.Interface)] [DispId(61502)] get; }
        [DispId(0x17)]
        OlImportance Importance { [DispId(0x17)] get; [DispId(0x17)] [param: In] set;  }
        [DispId(12296)]
        DateTime LastModificationTime { [DispId(12296)] get; }
        /// <summary>
        /// Comes back as a bare IUnknown pointer, so managed code can do nothing with it until it
        /// queries for some further interface.
        /// </summary>
        [DispId(61696)]
        object MAPIOBJECT { [DispId(61696)] [TypeLibFunc((short) 0x40)] [return: MarshalAs(UnmanagedType.IUnknown)] get; }
        [DispId(0x1a)]
        string MessageClass { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0x1a)] get; [DispId(0x1a)] [param: In][param: MarshalAs(UnmanagedType.BStr)] set;  }
        [DispId(0x8534)]
        string Mileage { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0x8534)] get; [DispId(0x8534)] [param: In][param: MarshalAs(UnmanagedType.BStr)] set;  }
        [DispId(0x850e)]
        bool NoAging { [DispId(0x850e)] get; [DispId(0x850e)] [param: In] set;  }
        [DispId(0x8552)]
        int OutlookInternalVersion { [DispId(0x8552)] get; }
        [DispId(0x8554)]
        string OutlookVersion { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0x8554)] get; }
        [DispId(61603)]
        bool Saved { [DispId(61603)] get; }
        [DispId(0x36)]
        OlSensitivity Sensitivity { [DispId(0x36)] get; [DispId(0x36)] [param: In] set;  }
        [DispId(0xe08)]
        int Size { [DispId(0xe08)] get; }
        [DispId(0x37)]
        string Subject { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0x37)] get; [DispId(0x37)] [param: In][param: MarshalAs(UnmanagedType.BStr)] set;  }
        [DispId(61468)]
        bool UnRead { [DispId(61468)] get; [DispId(61468)] [param: In] set;  }
        [DispId(0xf816)]
        IUserProperties UserProperties { [return: MarshalAs(UnmanagedType.Interface)] [DispId(0xf816)] get; }

        // Methods
        [DispId(61475)]
        void Close([In] OlInspectorClose SaveMode);
        /// <summary>
        /// The copy comes back as an IDispatch object, so callers must cast it before typed members
        /// are available.
        /// </summary>
        [DispId(61490)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object Copy();
        [DispId(61514)]
        void Delete();
        /// <summary>
        /// Modal is optional and is marshalled as a VARIANT, so C# callers may leave it out and the
        /// runtime passes a missing value in its place.
        /// </summary>
        [DispId(61606)]
        void Display([In, Optional, MarshalAs(UnmanagedType.Struct)] object Modal);
        /// <summary>
        /// The destination must be a folder wrapper that can be marshalled through this interface,
        /// and the result comes back as IDispatch.
        /// </summary>
        [DispId(61492)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object Move([In] IMAPIFolder DestFldr);
        [DispId(61491)]
        void PrintOut();
        [DispId(61512)]
        void Save();
        /// <summary>
        /// Path is sent as a BSTR, while Type is an optional VARIANT that callers may omit.
        /// </summary>
        [DispId(61521)]
        void SaveAs([In][MarshalAs(UnmanagedType.BStr)] string Path, [In, Optional, MarshalAs(UnmanagedType.Struct)] object Type);

        /// <summary>
        /// Calls through a ComImport interface are bound by slot position, in declaration order,
        /// with each get and set accessor taking its own slot. Moving, adding or removing any
        /// member anywhere but at the end shifts every later slot and sends calls to the wrong
        /// functions.
        /// </summary>
        [DispId(0x8110)]
        int ActualWork { [DispId(0x8110)] get; [DispId(0x8110)] [param: In] set;  }
        [DispId(0x812b)]
        string CardData { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0x812b)] get; [DispId(0x812b)] [param: In][param: MarshalAs(UnmanagedType.BStr)] set;  }
        [DispId(0x811c)]
        bool Complete { [DispId(0x811c)] get; [DispId(0x811c)] [param: In] set;  }
        /// <summary>
        /// Unlike its neighbours, both accessors also carry a TypeLibFunc flag, but the string
        /// still travels as a BSTR each way.
        /// </summary>
        [DispId(0x853a)]
        string Contacts { [TypeLibFunc((short) 0x40)] [return: MarshalAs(UnmanagedType.BStr)] [DispId(0x853a)] get; [TypeLibFunc((short) 0x40)] [param: In][param: MarshalAs(UnmanagedType.BStr)] [DispId(0x853a)] set;  }
        [DispId(0x853c)]
        string ContactNames { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0x853c)] get; [DispId(0x853c)] [param: In][param: MarshalAs(UnmanagedType.BStr)] set;  }
        [DispId(0x810f)]
        DateTime DateCompleted { [DispId(0x810f)] get; [DispId(0x810f)] [param: In] set;  }
        /// <summary>
        /// The value arrives as a raw short with no enum applied, so callers must interpret the
        /// number themselves.
        /// </summary>
        [DispId(0x812a)]
        short DelegationState { [DispId(0x812a)] get; }
        [DispId(0x8121)]
        string Delegator { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0x8121)] get; }
        [DispId(0x8105)]
        DateTime DueDate { [DispId(0x8105)] get; [DispId(0x8105)] [param: In] set;  }
        [DispId(0xf617)]
        bool IsRecurring { [DispId(0xf617)] get; }
        [DispId(0x8123)]
        int Ordinal { [DispId(0x8123)] get; [DispId(0x8123)] [param: In] set;  }
        [DispId(0x811f)]
        string Owner { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0x811f)] get; [DispId(0x811f)] [param: In][param: MarshalAs(UnmanagedType.BStr)] set;  }
        [DispId(0x8129)]
        short Ownership { [DispId(0x8129)] get; }
        [DispId(0xf61f)]
        int PercentComplete { [DispId(0xf61f)] get; [DispId(0xf61f)] [param: In] set;  }
        [DispId(0xf814)]
        IRecipients Recipients { [DispId(0xf814)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        [DispId(0x8502)]
        DateTime ReminderTime { [DispId(0x8502)] get; [DispId(0x8502)] [param: In] set;  }
        [DispId(0x851c)]
        bool ReminderOverrideDefault { [DispId(0x851c)] get; [DispId(0x851c)] [param: In] set;  }
        [DispId(0x851e)]
        bool ReminderPlaySound { [DispId(0x851e)] get; [DispId(0x851e)] [param: In] set;  }
        [DispId(0x8503)]
        bool ReminderSet { [DispId(0x8503)] get; [DispId(0x8503)] [param: In] set;  }
        [DispId(0x851f)]
        string ReminderSoundFile { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0x851f)] get; [DispId(0x851f)] [param: In][param: MarshalAs(UnmanagedType.BStr)] set;  }
        [DispId(0xf623)]
        short ResponseState { [DispId(0xf623)] get; }
        [DispId(0x8127)]
        string Role { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0x8127)] get; [DispId(0x8127)] [param: In][param: MarshalAs(UnmanagedType.BStr)] set;  }
        [DispId(0x812f)]
        string SchedulePlusPriority { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0x812f)] get; [DispId(0x812f)] [param: In][param: MarshalAs(UnmanagedType.BStr)] set;  }
        [DispId(0x8104)]
        DateTime StartDate { [DispId(0x8104)] get; [DispId(0x8104)] [param: In] set;  }
        /// <summary>
        /// Read and written as a raw short rather than an enum, so any value the caller passes is
        /// sent unchecked.
        /// </summary>
        [DispId(0x8101)]
        short Status { [DispId(0x8101)] get; [DispId(0x8101)] [param: In] set;  }
        [DispId(0xe02)]
        string StatusOnCompletionRecipients { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0xe02)] get; [DispId(0xe02)] [param: In][param: MarshalAs(UnmanagedType.BStr)] set;  }
        [DispId(0xe03)]
        string StatusUpdateRecipients { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0xe03)] get; [DispId(0xe03)] [param: In][param: MarshalAs(UnmanagedType.BStr)] set;  }
        [DispId(0x8103)]
        bool TeamTask { [DispId(0x8103)] get; [DispId(0x8103)] [param: In] set;  }
        [DispId(0x8111)]
        int TotalWork { [DispId(0x8111)] get; [DispId(0x8111)] [param: In] set;  }

        // Methods
        [DispId(0xf620)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ITaskItem Assign();
        [DispId(0xf622)]
        void CancelResponseState();
        [DispId(61605)]
        void ClearRecurrencePattern();
        /// <summary>
        /// Typed only as object even though it is marshalled as an interface, so callers cast the
        /// result to the pattern type they use.
        /// </summary>
        [DispId(61604)]
        [return: MarshalAs(UnmanagedType.Interface)]
        object GetRecurrencePattern();
        [DispId(0xf60d)]
        void MarkComplete();
        /// <summary>
        /// Both flags are VARIANT parameters with no Optional attribute, so unlike Display every
        /// caller must supply a value for each of them.
        /// </summary>
        [DispId(0xf621)]
        [return: MarshalAs(UnmanagedType.Interface)]
        ITaskItem Respond([In] short Response, [In, MarshalAs(UnmanagedType.Struct)] object fNoUI, [In, MarshalAs(UnmanagedType.Struct)] object fAdditionalTextDialog);
        [DispId(61557)]
        void Send();
        /// <summary>
        /// The outcome is returned as a bool, so callers can check the result directly.
        /// </summary>
        [DispId(0xf624)]
        bool SkipRecurrence();
        [DispId(0xf612)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object StatusReport();

        // Properties
        [DispId(0xf405)]
        object Links { [DispId(0xf405)] get; }
        [DispId(0xfa4d)]
        OlDownloadState DownloadState { [DispId(0xfa4d)] get; }
        /// <summary>
        /// A method placed among properties still occupies its own slot at this exact position, so
        /// it must not be moved alongside the properties around it.
        /// </summary>
        [DispId(0xfa0b)]
        void ShowCategoriesDialog();
        [DispId(0xfa09)]
        IItemProperties ItemProperties { [return: MarshalAs(UnmanagedType.Interface)] [DispId(0xfa09)] get; }
        [DispId(0x3fde)]
        int InternetCodepage { [DispId(0x3fde)] get; [DispId(0x3fde)] [param: In] set;  }
        /// <summary>
        /// The value is a plain short, both read and written.
        /// </summary>
        [DispId(0x8571)]
        short MarkForDownload { [DispId(0x8571)] get; [DispId(0x8571)] [param: In] set; }
        [DispId(0xfaa4)]
        bool IsConflict { [DispId(0xfaa4)] get; }
        [DispId(0xfaba)]
        bool AutoResolvedWinner { [DispId(0xfaba)] get; }
        [DispId(0xfabb)]
        object Conflicts { [DispId(0xfabb)] get; }
        [DispId(0xfafd)]
        IPropertyAccessor PropertyAccessor { [DispId(0xfafd)] [return: MarshalAs(UnmanagedType.Interface)] get; }
        /// <summary>
        /// Both directions marshal the account as an interface pointer, so the setter needs an
        /// object that can be handed over as IAccount.
        /// </summary>
        [DispId(0xfad1)]
        IAccount SendUsingAccount { [DispId(0xfad1)] [return: MarshalAs(UnmanagedType.Interface)] get; [DispId(0xfad1)] [param: In, MarshalAs(UnmanagedType.Interface)]set; }
        /// <summary>
        /// Despite its name, the value is typed as a DateTime and is marshalled as a date.
        /// </summary>
        [DispId(0x85a0)]
        DateTime ToDoTaskOrdinal { [DispId(0x85a0)] get; [DispId(0x85a0)] [param: In] set; }

        // Methods
        [DispId(0xfc54)]
        [return: MarshalAs(UnmanagedType.Interface)]
        object GetConversation();

        // Properties
        [DispId(0xfc75)]
        string ConversationID { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0xfc75)] get; }
        /// <summary>
        /// RTFBody is marshalled as a VARIANT in both directions, so the shape of the value read or
        /// written is decided by the COM side and the caller, not by this declaration.
        /// </summary>
        [DispId(0xfc84)]
        object RTFBody { [return: MarshalAs(UnmanagedType.Struct)] [DispId(0xfc84)] get; [DispId(0xfc84)] [param: In][param: MarshalAs(UnmanagedType.Struct)] set;  }
    }
}
