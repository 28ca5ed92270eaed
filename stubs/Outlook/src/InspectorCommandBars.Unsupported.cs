// Stands in for the mail client's object model: the members of InspectorCommandBars the add-in never calls.
using Office.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    public sealed partial class InspectorCommandBars
    {
        int ICommandBars.Count { get { throw NotSupported("Count"); } }
        ICommandBar ICommandBars.this[object index] { get { throw NotSupported("Item"); } }
        ICommandBar ICommandBars.Add(object name, object position, object menuBar, object temporary) { throw NotSupported("Add"); }
        ICommandBarControl ICommandBars.FindControl(object type, object id, object tag, object visible) { throw NotSupported("FindControl"); }
    }
}
