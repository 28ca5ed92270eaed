using System.Runtime.InteropServices;

namespace Office.Common.Interop.CTP
{
    /// <summary>
    /// A custom task pane of a host window: its properties and its events.
    /// </summary>
    [ComImport, Guid("000C033B-0000-0000-C000-000000000046")]
    public interface CustomTaskPane : ICustomTaskPane, ICustomTaskPaneEventsEvent
    {
    }
}
