/*
 * Imports the collection of open explorer windows, which gives their count, lookup of one explorer
 * and an Add that opens a new explorer on a folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
    [ComImport]
    [TypeLibType((short)0x1040)]
    [Guid("0006300A-0000-0000-C000-000000000046")]
    public interface IExplorersInterface : IEnumerable
    {
        // Properties
        [DispId(0xf000)]
        IApplication Application { [DispId(0xf000)] get; }
        [DispId(0xf00a)]
        OlObjectClass Class { [DispId(0xf00a)] get; }
        [DispId(0xf00b)]
        INameSpace Session { [DispId(0xf00b)] get; }
        [DispId(0xf001)]
        object Parent { [DispId(0xf001)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(80)]
        int Count { [DispId(80)] get; }
        /// <summary>
        /// DispId 0 makes this the default member. The index is a VARIANT, so either a position
        /// counted from 1, as in Outlook collections, or another key Outlook accepts can be passed.
        /// </summary>
        [DispId(0)]
        IExplorer this[object index] { [DispId(0)] get; }

        // Methods
        [DispId(0x5f)]
        IExplorer Add([In, MarshalAs(UnmanagedType.Struct)] object folder, [In, Optional] OlFolderDisplayMode displayMode);
    }
}
