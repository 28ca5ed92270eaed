/*
 * The .NET event form of the task pane events, carried out by the provider class named in the
 * attribute.
 */
using System.Runtime.InteropServices;

namespace Office.Common.Interop.CTP
{
    [ComEventInterface(typeof(ICustomTaskPaneEvents), typeof(CustomTaskPaneEventsProvider))]
    public interface ICustomTaskPaneEventsEvent
    {
        event CustomTaskPaneEventHandler VisibleStateChange;

        event CustomTaskPaneEventHandler DockPositionStateChange;
    }
}
