/*
 * Handler for task pane events; it receives the pane that raised the event.
 */
namespace Office.Common.Interop.CTP
{
    public delegate void CustomTaskPaneEventHandler(CustomTaskPane customTaskPaneInst);
}
