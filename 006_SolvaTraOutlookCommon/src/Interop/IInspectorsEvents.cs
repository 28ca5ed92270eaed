/*
 * Defines the dispatch-only sink Outlook calls with each newly opened inspector. PreserveSig keeps
 * NewInspector's signature exactly as declared, without HRESULT rewriting.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace SolvaTra.Outlook.Common.Interop
{
    [ComImport]
    [Guid("00063079-0000-0000-C000-000000000046")]
    [TypeLibType((short)0x1000)]
    [ComVisible(true)]
    [InterfaceType((short)2)]
    public interface IInspectorsEvents
    {
        // Methods
        [DispId(0xf001), MethodImpl(MethodImplOptions.PreserveSig)]
        void NewInspector([In] IInspector inspector);
    }
}
