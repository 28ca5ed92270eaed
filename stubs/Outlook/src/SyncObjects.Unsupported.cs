// Stands in for the mail client's object model: the members of SyncObjects the add-in never calls.
using System;
using System.Collections;
using Office.Common.Interop;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    public sealed partial class SyncObjects
    {
        ISyncObject ISyncObjects.AppFolders { get { throw NotSupported("AppFolders"); } }
    }
}
