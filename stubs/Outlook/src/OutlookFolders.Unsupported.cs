// Stands in for the mail client's object model: the members of OutlookFolders the add-in never calls.
using System;
using System.Collections;
using Office.Common.Interop;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    public sealed partial class OutlookFolders
    {
        object IFolders.RawTable { get { throw NotSupported("RawTable"); } }
        void IFolders.Remove(int index) { throw NotSupported("Remove"); }
    }
}
