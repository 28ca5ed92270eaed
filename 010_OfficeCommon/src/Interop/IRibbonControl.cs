using System.Runtime.InteropServices;

namespace Office.Common.Interop
{
    /// <summary>
    /// The ribbon control a callback is made for.
    /// </summary>
    [ComImport, Guid("000C0395-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IRibbonControl
    {
        [DispId(1)]
        string Id { get; }

        /// <summary>
        /// The window (explorer or inspector) the control sits in.
        /// </summary>
        [DispId(2)]
        object Context { [return: MarshalAs(UnmanagedType.IDispatch)] get; }

        [DispId(3)]
        string Tag { get; }
    }
}
