/*
 * Send handler; setting cancel to true is passed back to the caller.
 */
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
    public delegate void SendEventHandler([In] [Out] ref bool cancel);
}
