/*
 * IDispatch view of one add-in entry in the host: its description, ProgId, Guid, connection state
 * and Object.
 */
using System.Runtime.InteropServices;

namespace Office.Common.Interop
{
    [ComImport, Guid("000C033A-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICOMAddIn
    {
        string Description { get; set; }

        string ProgId { get; }

        string Guid { get; }

        bool Connect { get; set; }

        object Object { get; set; }
    }
}
