/*
 * IDispatch view of a collection of Word windows.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Office.Common.Interop.Word
{
    /// <summary>
    /// The windows of a document, 1-based.
    /// </summary>
    [ComImport, Guid("00020961-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface Windows
    {
        int Count { get; }

        /// <summary>
        /// Named WindowAt because the default indexer name, Item, would clash with the two Item
        /// methods.
        /// </summary>
        [IndexerName("WindowAt")]
        Window this[int index] { get; }

        Window Item(int index);

        Window Item([In] ref object index);
    }
}
