/*
 * Declares two COM interfaces: one folder entry and a collection of such entries.
 * INavigationFolders hands out INavigationFolder wrappers through its indexer and Add, and Remove
 * takes one of those wrappers back. Each entry exposes its folder as an IMAPIFolder.
 */
using System;
using System.Runtime.InteropServices;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Outlook.Common.Interop
{

    [Guid("000630F2-0000-0000-C000-000000000046")]
    [ComImport]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface INavigationFolder
    {

        [DispId(61440)]
        IApplication Application { [DispId(61440)] get; }
        [DispId(61450)]
        OlObjectClass Class { [DispId(61450)] get; }
        [DispId(61451)]
        INameSpace Session { [DispId(61451)] get; }
        [DispId(61441)]
        object Parent { [DispId(61441)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        
        [DispId(64452)]
        IMAPIFolder Folder { [DispId(64452)] get; }
        [DispId(64453)]
        bool IsSelected { [DispId(64453)] get; [DispId(64453)] [param: In] set; }
        [DispId(64454)]
        bool IsSideBySide{[DispId(64454)] get; [DispId(64454)] [param:In]set;}
        [DispId(64455)]
        int Position { [DispId(64455)] get; [DispId(64455)] [param: In] set; }
        [DispId(64456)]
        bool IsRemovable { [DispId(64456)] get; }
        [DispId(8450)]
        string DisplayName { [DispId(8450)] [return: MarshalAs(UnmanagedType.BStr)] get; }

    }

    [Guid("000630F1-0000-0000-C000-000000000046")]
    [ComImport]
    [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface INavigationFolders : System.Collections.IEnumerable
    {
        [DispId(61440)]
        IApplication Application { [DispId(61440)] get; }
        [DispId(61450)]
        OlObjectClass Class { [DispId(61450)] get; }
        [DispId(61451)]
        INameSpace Session { [DispId(61451)] get; }
        [DispId(61441)]
        object Parent { [DispId(61441)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }

        [DispId(80)]
        int Count { [DispId(80)] get; }

        [DispId(0)]
        INavigationFolder this[object index] { [DispId(0)] get; }

        [DispId(64450)]
        INavigationFolder Add([In, MarshalAs(UnmanagedType.Interface)] IMAPIFolder folder);

        [DispId(64451)]
        void Remove([In, MarshalAs(UnmanagedType.Interface)] INavigationFolder removableFolder);
    }
}
