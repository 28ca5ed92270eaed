// Stand-in for the MAPI wrapper library over a local mail store on disk.
using System.Runtime.InteropServices;

namespace SolvatraRedLib
{
    internal static class MapiErrors
    {
        public const int MAPI_E_NOT_FOUND = unchecked((int)0x8004010F);
        public const int MAPI_E_INVALID_ENTRYID = unchecked((int)0x80040107);
        public const int MAPI_E_COLLISION = unchecked((int)0x80040604);
        public const int MAPI_E_NO_ACCESS = unchecked((int)0x80070005);
        public const int MAPI_E_INVALID_PARAMETER = unchecked((int)0x80070057);

        public static COMException NotFound(string what)
        {
            return new COMException("MAPI_E_NOT_FOUND: " + what, MAPI_E_NOT_FOUND);
        }

        public static COMException InvalidEntryId(string entryId)
        {
            return new COMException("MAPI_E_INVALID_ENTRYID: " + entryId, MAPI_E_INVALID_ENTRYID);
        }

        public static COMException Collision(string what)
        {
            return new COMException("MAPI_E_COLLISION: " + what, MAPI_E_COLLISION);
        }

        public static COMException NoAccess(string what)
        {
            return new COMException("MAPI_E_NO_ACCESS: " + what, MAPI_E_NO_ACCESS);
        }

        public static COMException InvalidParameter(string what)
        {
            return new COMException("MAPI_E_INVALID_PARAMETER: " + what, MAPI_E_INVALID_PARAMETER);
        }
    }
}
