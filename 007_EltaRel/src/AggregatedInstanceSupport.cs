/*
 * Declares two IUnknown-based COM interop interfaces for building an aggregated instance from
 * assembly and type names and passing a raw inner pointer; their method order defines the vtable
 * layout.
 */
using System;
using System.Runtime.InteropServices;

namespace EltaRel
{
    [ComImport]
    [Guid("142A261B-1550-4849-B109-715AA4629A14")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IManagedAggregator
    {
        void CreateAggregatedInstance(string assemblyName, string typeName, IComAggregator outerObject);
    }
   
    [ComImport]
    [Guid("7B70C487-B741-4973-B915-B812A91BDF63")]
    [InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface IComAggregator
    {
        void SetInnerPointer(IntPtr pUnkInner);
    }
}
