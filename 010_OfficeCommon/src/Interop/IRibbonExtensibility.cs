using System.Runtime.InteropServices;

namespace Office.Common.Interop
{
    /// <summary>
    /// Implemented by an add-in that customizes the ribbon: the host asks it for the customUI XML
    /// of each ribbon it loads.
    /// </summary>
    [ComImport, Guid("000C0396-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface IRibbonExtensibility
    {
        [DispId(1)]
        string GetCustomUI([In] string ribbonID);
    }
}
