/*
 * Declares the managed face of an Outlook explorer window's COM interface. Add-in code can use it
 * to read and change the shown folder, view, selection and panes, and to move, size, activate,
 * display or close the window. It also runs and clears searches. The interface is imported, not
 * implemented, so each member forwards to the COM object. Returned types such as IMAPIFolder,
 * ISelection, IPanes and INavigationPane are other imported interfaces from the same namespace.
 */
using System;
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
    /// <summary>
    /// With no InterfaceType attribute the import is treated as dual, so the order in which members
    /// are declared sets the vtable slots the runtime calls. Inserting, removing or reordering
    /// members would reach the wrong native method even if every DispId stays right.
    /// </summary>
    [ComImport]
    [Guid("00063003-0000-0000-C000-000000000046")]
    [TypeLibType((short)0x1040)]
    public interface IExplorer
    {
        [DispId(0xf000)]
        IApplication Application { [DispId(0xf000)] get; }
        [DispId(0xf00a)]
        OlObjectClass Class { [DispId(0xf00a)] get; }
        [DispId(0xf00b)]
        INameSpace Session { [DispId(0xf00b)] get; }
        [DispId(0xf001)]
        object Parent { [DispId(0xf001)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(0x2100)]
        Office.Common.Interop.ICommandBars CommandBars { [DispId(0x2100)] get; }
        [DispId(0x2101)]
        IMAPIFolder CurrentFolder { [DispId(0x2101)] get; [DispId(0x2101)] [param: In] set; }
        [DispId(0x2103)]
        void Close();
        [DispId(0x2104)]
        void Display();
        [DispId(0x2111)]
        string Caption { [DispId(0x2111)] get; }
        [DispId(0x2200)]
        object CurrentView {
            [DispId(0x2200)]
            [return: MarshalAs(UnmanagedType.Struct)]
            get;
            [DispId(0x2200)]
            [param: In, MarshalAs(UnmanagedType.Struct)]
            set;
        }
        [DispId(0x2114)]
        int Height { [DispId(0x2114)] get; [DispId(0x2114)] [param: In] set; }
        [DispId(0x2115)]
        int Left { [DispId(0x2115)] get; [DispId(0x2115)] [param: In] set; }
        [DispId(0x2201)]
        IPanes Panes { [DispId(0x2201)] get; }
        [DispId(0x2202)]
        ISelection Selection { [DispId(0x2202)] get; }
        [DispId(0x2116)]
        int Top { [DispId(0x2116)] get; [DispId(0x2116)] [param: In] set; }
        [DispId(0x2117)]
        int Width { [DispId(0x2117)] get; [DispId(0x2117)] [param: In] set; }
        [DispId(0x2112)]
        OlWindowState WindowState { [DispId(0x2112)] get; [DispId(0x2112)] [param: In] set; }
        [DispId(0x2113)]
        void Activate();
        [DispId(0x2203)]
        bool IsPaneVisible([In] OlPane pane);
        [DispId(0x2204)]
        void ShowPane([In] OlPane pane, [In] bool visible);
        [DispId(0x3109)]
        object Views { [TypeLibFunc((short)0x40), DispId(0x3109)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(0xfa92)]
        object HTMLDocument { [DispId(0xfa92)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(0xfab1), TypeLibFunc((short)0x40)]
        void SelectFolder([In] IMAPIFolder folder);
        [DispId(0xfab2), TypeLibFunc((short)0x40)]
        void DeselectFolder([In] IMAPIFolder folder);
        [TypeLibFunc((short)0x40), DispId(0xfab3)]
        bool IsFolderSelected([In] IMAPIFolder folder);
        [DispId(0xfbb3)]
        INavigationPane NavigationPane { [DispId(0xfbb3)] get; }
        [DispId(0xfbcd)]
        void ClearSearch();
        [DispId(0xfa65)]
        void Search([In] string query, [In] OlSearchScope searchScope);
    }
}
