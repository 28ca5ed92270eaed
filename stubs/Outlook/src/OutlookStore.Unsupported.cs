// Stands in for the mail client's object model: the members of OutlookStore the add-in never calls.
using System;
using System.Collections;
using Office.Common.Interop;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    public sealed partial class OutlookStore
    {
        OlExchangeStoreType IStore.ExchangeStoreType { get { throw NotSupported("ExchangeStoreType"); } }
        IPropertyAccessor IStore.PropertyAccessor { get { throw NotSupported("PropertyAccessor"); } }
        bool IStore.IsInstantSearchEnabled { get { throw NotSupported("IsInstantSearchEnabled"); } }
        IFolders IStore.GetSearchFolders() { throw NotSupported("GetSearchFolders"); }
        object IStore.GetRules() { throw NotSupported("GetRules"); }
        IMAPIFolder IStore.GetSpecialFolder(OlSpecialFolders folderType) { throw NotSupported("GetSpecialFolder"); }
    }
}
