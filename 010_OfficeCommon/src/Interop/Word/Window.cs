using System.Runtime.InteropServices;

namespace Office.Common.Interop.Word
{
    /// <summary>
    /// A window of a document: its selection, and how far it is scrolled.
    /// </summary>
    [ComImport, Guid("00020962-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Window
    {
        IDocument Document { get; }

        ISelection Selection { get; }

        /// <summary>
        /// How far the window is scrolled down, in percent of the document.
        /// </summary>
        int VerticalPercentScrolled { get; }

        /// <summary>
        /// The height of the window's working area, in points.
        /// </summary>
        int UsableHeight { get; }
    }
}
