// Stands in for the mail client's object model: the members of OutlookFolder the add-in never calls.
using System;
using System.Collections;
using Office.Common.Interop;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    public sealed partial class OutlookFolder
    {
        /// <summary>
        /// Every member here throws in this stub, where Outlook reads or sets the folder's value;
        /// CopyTo, Delete and MoveTo leave the store as it was instead of copying, deleting or
        /// moving the folder.
        /// </summary>
        string IMAPIFolder.DefaultMessageClass { get { throw NotSupported("DefaultMessageClass"); } }
        int IMAPIFolder.UnReadItemCount { get { throw NotSupported("UnReadItemCount"); } }
        object IMAPIFolder.UserPermissions { get { throw NotSupported("UserPermissions"); } }
        string IMAPIFolder.WebViewURL { get { throw NotSupported("WebViewURL"); } set { throw NotSupported("WebViewURL"); } }
        bool IMAPIFolder.WebViewAllowNavigation { get { throw NotSupported("WebViewAllowNavigation"); } set { throw NotSupported("WebViewAllowNavigation"); } }
        string IMAPIFolder.AddressBookName { get { throw NotSupported("AddressBookName"); } set { throw NotSupported("AddressBookName"); } }
        bool IMAPIFolder.ShowAsOutlookAB { get { throw NotSupported("ShowAsOutlookAB"); } set { throw NotSupported("ShowAsOutlookAB"); } }
        bool IMAPIFolder.InAppFolderSyncObject { get { throw NotSupported("InAppFolderSyncObject"); } set { throw NotSupported("InAppFolderSyncObject"); } }
        IView IMAPIFolder.CurrentView { get { throw NotSupported("CurrentView"); } }
        bool IMAPIFolder.CustomViewsOnly { get { throw NotSupported("CustomViewsOnly"); } set { throw NotSupported("CustomViewsOnly"); } }
        IViews IMAPIFolder.Views { get { throw NotSupported("Views"); } }
        bool IMAPIFolder.IsSharePointFolder { get { throw NotSupported("IsSharePointFolder"); } }
        OlShowItemCount IMAPIFolder.ShowItemCount { get { throw NotSupported("ShowItemCount"); } set { throw NotSupported("ShowItemCount"); } }
        IPropertyAccessor IMAPIFolder.PropertyAccessor { get { throw NotSupported("PropertyAccessor"); } }
        object IMAPIFolder.UserDefinedProperties { get { throw NotSupported("UserDefinedProperties"); } }
        IMAPIFolder IMAPIFolder.CopyTo(IMAPIFolder destinationFolder) { throw NotSupported("CopyTo"); }
        void IMAPIFolder.Delete() { throw NotSupported("Delete"); }
        void IMAPIFolder.MoveTo(IMAPIFolder destinationFolder) { throw NotSupported("MoveTo"); }
        void IMAPIFolder.AddToPFFavorites() { throw NotSupported("AddToPFFavorites"); }
        void IMAPIFolder.AddToFavorites(object fNoUI, object name) { throw NotSupported("AddToFavorites"); }
        object IMAPIFolder.GetStorage(string storageIdentifier, OlStorageIdentifierType storageIdentifierType) { throw NotSupported("GetStorage"); }
        object IMAPIFolder.GetTable(object filter, object tableContents) { throw NotSupported("GetTable"); }
        object IMAPIFolder.GetCalendarExporter() { throw NotSupported("GetCalendarExporter"); }
    }
}
