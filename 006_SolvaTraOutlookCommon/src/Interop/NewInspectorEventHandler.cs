/*
 * Signature for new-inspector handlers; ComVisible(false) keeps it out of COM export.
 */
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
    [ComVisible(false)]
    public delegate void NewInspectorEventHandler([In] IInspector inspector);
}
