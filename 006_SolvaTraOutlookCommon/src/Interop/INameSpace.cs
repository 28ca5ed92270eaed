/*
 * Declares the session-level COM interface. Code uses it to reach folders, stores, recipients,
 * address lists and items, either by entry ID or through the default-folder lookups. Most getters
 * and methods return other interop interfaces from this namespace, and the caller continues on
 * those wrappers. As a ComImport dual interface, its members map to vtable slots in declaration
 * order after the IDispatch methods. Each DispId gives the matching late-bound ID.
 */
using System;
using System.Runtime.InteropServices;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Outlook.Common.Interop
{
    /// <summary>
    /// This is the interface ID the runtime asks for when an object is cast to INameSpace, which is
    /// also the type that every Session property here returns.
    /// </summary>
    [Guid("00063002-0000-0000-C000-000000000046")]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    [ComImport]
    public interface INameSpace
    {
        [DispId(61440)]
        IApplication Application { [DispId(61440)] get; }
        [DispId(61450)]
        OlObjectClass Class { [DispId(61450)] get; }
        [DispId(61451)]
        INameSpace Session { [DispId(61451)] get; }
        [DispId(61441)]
        object Parent { [DispId(61441)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(8449)]
        IRecipient CurrentUser { [DispId(8449)] get; }
        [DispId(8451)]
        IFolders Folders { [DispId(8451)] get; }
        [DispId(8452)]
        string Type { [DispId(8452)] get; }
        [DispId(8461)]
        IAddressLists AddressLists { [DispId(8461)] get; }

        [DispId(8458)]
        IRecipient CreateRecipient([In] string recipientName);

        [DispId(8459)]
        IMAPIFolder GetDefaultFolder([In] OlDefaultFolders folderType);

        [DispId(8456)]
        IMAPIFolder GetFolderFromID([In] string entryIDFolder, [In, MarshalAs(UnmanagedType.Struct)] object entryIDStore);

        [DispId(8457)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object GetItemFromID([In] string entryIDItem, [In, MarshalAs(UnmanagedType.Struct)] object entryIDStore);

        [DispId(8455)]
        IRecipient GetRecipientFromID([In] string entryID);

        [DispId(8460)]
        IMAPIFolder GetSharedDefaultFolder([In] IRecipient recipient, [In] OlDefaultFolders folderType);

        [DispId(8454)]
        void Logoff();

        [DispId(8453)]
        void Logon([Optional, In, MarshalAs(UnmanagedType.Struct)] object profile, [Optional, In, MarshalAs(UnmanagedType.Struct)] object password, [Optional, In, MarshalAs(UnmanagedType.Struct)] object showDialog, [Optional, In, MarshalAs(UnmanagedType.Struct)] object newSession);

        [DispId(8462)]
        IMAPIFolder PickFolder();

        [TypeLibFunc((short)64)]
        [DispId(8471)]
        void RefreshRemoteHeaders();

        [DispId(8472)]
        ISyncObjects SyncObjects { [DispId(8472)] get; }

        [DispId(8473)]
        void AddStore([In, MarshalAs(UnmanagedType.Struct)] object store);

        [DispId(8474)]
        void RemoveStore([In] IMAPIFolder folder);
        
        [DispId(64076)]
        bool Offline { [DispId(64076)] get; }
        
        [DispId(64013)]
        void Dial([Optional, In, MarshalAs(UnmanagedType.Struct)] object contactItem);
        
        [DispId(61696)]
        object MAPIOBJECT { [TypeLibFunc((short)64), DispId(61696)] [return: MarshalAs(UnmanagedType.IUnknown)] get; }
        
        [DispId(64193)]
        OlExchangeConnectionMode ExchangeConnectionMode { [DispId(64193)] get; }

        [DispId(64197)]
        void AddStoreEx([In,MarshalAs(UnmanagedType.Struct)]object store,[In]OlStoreType type);

        [DispId(64208)]
        IAccounts Accounts { [DispId(64208)] get; }
        
        [DispId(64213)]
        string CurrentProfileName { [DispId(64213)] get; }
        
        [DispId(64216)]
        IStores Stores { [DispId(64216)] get; }

        [DispId(64225)]
        object GetSelectNamesDialog();

        [DispId(64215)]
        void SendAndReceive([In]bool showProgressDialog);

        [DispId(64236)]
        IStore DefaultStore { [DispId(64236)] get; }

        [DispId(64260)]
        IAddressEntry GetAddressEntryFromID([In]string id);

        [DispId(64261)]
        IAddressList GetGlobalAddressList();

        [DispId(64262)]
        IStore GetStoreFromID([In]string id);

        [DispId(64421)]
        ICategories Categories { [DispId(64421)] get; }

        [DispId(64502)]
        IMAPIFolder OpenSharedFolder([In]string path,[In,MarshalAs(UnmanagedType.Struct),Optional] object name,[In,MarshalAs(UnmanagedType.Struct),Optional] object downloadAttachments,[In,MarshalAs(UnmanagedType.Struct),Optional] object useTTL);

        [DispId(64503)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object OpenSharedItem([In]string path);

        [DispId(64484)]
        object CreateSharingItem([In, MarshalAs(UnmanagedType.Struct)] object context, [Optional, In, MarshalAs(UnmanagedType.Struct)] object provider);

        [DispId(64517)]
        string ExchangeMailboxServerName { [DispId(64517)] get; }

        [DispId(64516)]
        string ExchangeMailboxServerVersion { [DispId(64516)] get; }

        [DispId(64508)]
        bool CompareEntryIDs([In]string firstEntryID,[In]string secondEntryID);
        
        [DispId(64515)]
        string AutoDiscoverXml { [DispId(64515)] get; }

        [DispId(64558)]
        int AutoDiscoverConnectionMode { [DispId(64558)] get; }
    }
}
