using System.Runtime.InteropServices;

namespace Office.Common.Interop
{
    /// <summary>
    /// The loaded ribbon, handed to the onLoad callback; invalidating makes the host ask the
    /// callbacks again.
    /// </summary>
    [ComImport, Guid("000C03A7-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IRibbonUI
    {
        [DispId(1)]
        void Invalidate();

        [DispId(2)]
        void InvalidateControl([In] string controlId);

        [DispId(4)]
        void InvalidateControlMso([In] string controlId);
    }
}
