using System.Collections;
using System.Runtime.InteropServices;

namespace Office.Common.Interop.Word
{
    /// <summary>
    /// The hyperlinks of a document or selection, 1-based.
    /// </summary>
    [ComImport, Guid("0002099C-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IHyperlinks : IEnumerable
    {
        int Count { get; }

        IHyperlink Item(int index);

        /// <summary>
        /// Turns the anchor range into a hyperlink to address; the screen tip is the link's title.
        /// </summary>
        IHyperlink Add(object anchor, object address, object subAddress, object screenTip, object textToDisplay, object target);

        IHyperlink Add(object anchor, ref object address, ref object subAddress, ref object screenTip, ref object textToDisplay, ref object target);
    }
}
