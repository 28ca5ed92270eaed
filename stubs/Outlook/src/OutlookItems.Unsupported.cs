// Stands in for the mail client's object model: the members of OutlookItems the add-in never calls.
using System;
using System.Collections;
using Office.Common.Interop;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    public sealed partial class OutlookItems
    {
        object IItems.RawTable { get { throw NotSupported("RawTable"); } }
        bool IItems.IncludeRecurrences { get { throw NotSupported("IncludeRecurrences"); } set { throw NotSupported("IncludeRecurrences"); } }
        void IItems.ResetColumns() { throw NotSupported("ResetColumns"); }
        IItems IItems.Restrict(string filter) { throw NotSupported("Restrict"); }
        void IItems.SetColumns(string columns) { throw NotSupported("SetColumns"); }
        void IItems.Sort(string property, object descending) { throw NotSupported("Sort"); }
    }
}
