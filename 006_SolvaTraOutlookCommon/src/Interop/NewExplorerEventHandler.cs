/*
 * Signature for handlers that receive a newly created explorer window.
 */
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
    public delegate void NewExplorerEventHandler([In] IExplorer explorer);
}
