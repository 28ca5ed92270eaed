using System.Runtime.InteropServices;

namespace Office.Common.Interop.Word
{
    /// <summary>
    /// A document of the word processor, e.g. the body editor of a mail (Inspector.WordEditor).
    /// </summary>
    [ComImport, Guid("0002096B-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IDocument
    {
        Windows Windows { get; }

        IHyperlinks Hyperlinks { get; }
    }
}
