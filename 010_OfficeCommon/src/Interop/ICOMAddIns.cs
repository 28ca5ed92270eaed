using System.Runtime.InteropServices;

namespace Office.Common.Interop
{
    [ComImport, Guid("000C0339-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICOMAddIns
    {
        int Count { get; }

        /// <summary>
        /// The add-in by 1-based index or by ProgId.
        /// </summary>
        ICOMAddIn Item([In] ref object index);

        /// <summary>
        /// Re-reads the list of registered add-ins.
        /// </summary>
        void Update();
    }
}
