// Stands in for the mail client's object model: the members of OutlookMailItem the add-in never calls.
using System;
using System.Collections;
using Office.Common.Interop;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    public sealed partial class OutlookMailItem
    {
        IRecipients IMailItem.Recipients { get { throw NotSupported("Recipients"); } }
    }
}
