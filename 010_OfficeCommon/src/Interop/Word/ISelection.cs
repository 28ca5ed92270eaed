using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Office.Common.Interop.Word
{
    /// <summary>
    /// The selection (or caret) in a document window.
    /// </summary>
    [ComImport, Guid("00020975-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ISelection
    {
        IRange Range { get; }

        IHyperlinks Hyperlinks { get; }

        string Text { get; set; }

        /// <summary>
        /// Character position where the selection ends.
        /// </summary>
        int End { get; set; }

        /// <summary>
        /// Information about the selection, e.g. its position relative to the text boundary in points.
        /// </summary>
        [IndexerName("Information")]
        object this[WdInformation type] { get; }

        void InsertAfter(string text);

        void SetRange(int start, int end);

        /// <summary>
        /// Moves the start by count units (back when negative); returns how many units it moved.
        /// </summary>
        int MoveStart(WdUnits unit, int count);
    }
}
