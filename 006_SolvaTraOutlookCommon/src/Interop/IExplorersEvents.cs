/*
 * Defines the sink Outlook calls when a new explorer window opens. InterfaceType 2 makes it
 * dispatch-only, so the call is matched by NewExplorer's DispId, not by its position.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace SolvaTra.Outlook.Common.Interop
{
    [ComImport]
    [InterfaceType((short)2)]
    [Guid("00063078-0000-0000-C000-000000000046")]
    [TypeLibType((short)0x1000)]
    [ComVisible(true)]
    public interface IExplorersEvents
    {
        // Methods
        [MethodImpl(MethodImplOptions.PreserveSig), DispId(0xf001)]
        void NewExplorer([In] IExplorer explorer);
    }
}
