/*
 * Declares the COM IOLEWindow interface, so that a COM object can be asked for its native window
 * handle.
 */
namespace SolvaTra.Outlook.Common.Interop
{
    using System;

    [System.Runtime.InteropServices.ComImport]
    [System.Runtime.InteropServices.Guid("00000114-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.InterfaceType(System.Runtime.InteropServices.ComInterfaceType.InterfaceIsIUnknown)]
    [System.Runtime.InteropServices.ComVisible(false)]
    internal interface IOLEWindow
    {
        /// <summary>
        /// Member order must match the COM vtable layout, so GetWindow must stay before
        /// ContextSensitiveHelp.
        /// </summary>
        void GetWindow(out IntPtr wnd);
        void ContextSensitiveHelp(bool fEnterMode);
    }
}
