// Stands in for the mail client's object model: the members of OutlookNameSpace the add-in never calls.
using System;
using System.Collections;
using Office.Common.Interop;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    public sealed partial class OutlookNameSpace
    {
        /// <summary>
        /// Every member in this part throws the exception NotSupported gives, named after the
        /// member, although Outlook implements all of them on its NameSpace.
        /// </summary>
        IRecipient INameSpace.CurrentUser { get { throw NotSupported("CurrentUser"); } }
        IAddressLists INameSpace.AddressLists { get { throw NotSupported("AddressLists"); } }
        IAccounts INameSpace.Accounts { get { throw NotSupported("Accounts"); } }
        ICategories INameSpace.Categories { get { throw NotSupported("Categories"); } }
        string INameSpace.AutoDiscoverXml { get { throw NotSupported("AutoDiscoverXml"); } }
        int INameSpace.AutoDiscoverConnectionMode { get { throw NotSupported("AutoDiscoverConnectionMode"); } }
        IRecipient INameSpace.CreateRecipient(string recipientName) { throw NotSupported("CreateRecipient"); }
        IRecipient INameSpace.GetRecipientFromID(string entryID) { throw NotSupported("GetRecipientFromID"); }
        IMAPIFolder INameSpace.GetSharedDefaultFolder(IRecipient recipient, OlDefaultFolders folderType) { throw NotSupported("GetSharedDefaultFolder"); }
        IMAPIFolder INameSpace.PickFolder() { throw NotSupported("PickFolder"); }
        void INameSpace.RefreshRemoteHeaders() { throw NotSupported("RefreshRemoteHeaders"); }
        void INameSpace.AddStore(object store) { throw NotSupported("AddStore"); }
        void INameSpace.RemoveStore(IMAPIFolder folder) { throw NotSupported("RemoveStore"); }
        void INameSpace.Dial(object contactItem) { throw NotSupported("Dial"); }
        void INameSpace.AddStoreEx(object store, OlStoreType type) { throw NotSupported("AddStoreEx"); }
        object INameSpace.GetSelectNamesDialog() { throw NotSupported("GetSelectNamesDialog"); }
        void INameSpace.SendAndReceive(bool showProgressDialog) { throw NotSupported("SendAndReceive"); }
        IAddressEntry INameSpace.GetAddressEntryFromID(string id) { throw NotSupported("GetAddressEntryFromID"); }
        IAddressList INameSpace.GetGlobalAddressList() { throw NotSupported("GetGlobalAddressList"); }
        IMAPIFolder INameSpace.OpenSharedFolder(string path, object name, object downloadAttachments, object useTTL) { throw NotSupported("OpenSharedFolder"); }
        object INameSpace.OpenSharedItem(string path) { throw NotSupported("OpenSharedItem"); }
        object INameSpace.CreateSharingItem(object context, object provider) { throw NotSupported("CreateSharingItem"); }
    }
}
