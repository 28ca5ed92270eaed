/*
 * Imports the COM interface of an Outlook inspector, the window that shows a single item. Through
 * it code reaches the item and its editors, switches or hides form pages, creates, opens and saves
 * form regions, and moves, sizes, shows or closes the window. Every call goes to the running
 * Outlook instance. CurrentItem, HTMLEditor, WordEditor and the form-region results come back as
 * plain IDispatch objects, which callers must cast to the interface they expect.
 */
using System;
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
    /// <summary>
    /// This interface is dual by default, so members are called through vtable slots in declaration
    /// order, and that order must not change.
    /// </summary>
    [ComImport]
    [TypeLibType((short)0x1040)]
    [Guid("00063005-0000-0000-C000-000000000046")]
    public interface IInspector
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
        [DispId(0x2102)]
        object CurrentItem { [DispId(0x2102)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(0x2110)]
        OlEditorType EditorType { [DispId(0x2110)] get; }
        [DispId(0x2106)]
        object ModifiedFormPages { [DispId(0x2106)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        /// <summary>
        /// saveMode decides whether pending changes are saved, discarded or prompted for when the
        /// window closes.
        /// </summary>
        [DispId(0x2103)]
        void Close([In] OlInspectorClose saveMode);
        [DispId(0x2104)]
        void Display([In, Optional, MarshalAs(UnmanagedType.Struct)] object modal);
        [DispId(0x2108)]
        void HideFormPage([In] string pageName);
        [DispId(0x2105)]
        bool IsWordMail();
        [DispId(0x210c)]
        void SetCurrentFormPage([In] string pageName);
        [DispId(0x2109)]
        void ShowFormPage([In] string pageName);
        [DispId(0x210e)]
        object HTMLEditor { [TypeLibFunc((short)0x40), DispId(0x210e)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(0x210f)]
        object WordEditor { [DispId(0x210f)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(0x2111)]
        string Caption { [DispId(0x2111)] get; }
        [DispId(0x2114)]
        int Height { [DispId(0x2114)] get; [DispId(0x2114)] [param: In] set; }
        [DispId(0x2115)]
        int Left { [DispId(0x2115)] get; [DispId(0x2115)] [param: In] set; }
        [DispId(0x2116)]
        int Top { [DispId(0x2116)] get; [DispId(0x2116)] [param: In] set; }
        [DispId(0x2117)]
        int Width { [DispId(0x2117)] get; [DispId(0x2117)] [param: In] set; }
        [DispId(0x2112)]
        OlWindowState WindowState { [DispId(0x2112)] get; [DispId(0x2112)] [param: In] set; }
        [DispId(0x2113)]
        void Activate();
        [DispId(0xfac9)]
        void SetControlItemProperty([In, MarshalAs(UnmanagedType.IDispatch)] object control, [In] string propertyName);
        [DispId(0xfbed)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object NewFormRegion();
        [DispId(0xfbff)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object OpenFormRegion([In] string path);
        /// <summary>
        /// The page is passed as an IDispatch object and is written to fileName.
        /// </summary>
        [DispId(0xfc00)]
        void SaveFormRegion([In, MarshalAs(UnmanagedType.IDispatch)] object page, [In] string fileName);
    }
}
