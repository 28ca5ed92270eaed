/*
 * Imports the collection of open inspectors, which gives their count, indexed access and an Add
 * that opens an inspector for a given item.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
    [ComImport]
    [Guid("00063008-0000-0000-C000-000000000046")]
    [TypeLibType((short)0x1040)]
    public interface IInspectorsInterface : IEnumerable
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
        /// DispId 0 makes this the default member, and the index is a VARIANT that takes a 1-based
        /// position.
        /// </summary>
        [DispId(0)]
        IInspector this[object index] { [DispId(0)] get; }

        // Methods
        [DispId(0x5f)]
        IInspector Add([In, MarshalAs(UnmanagedType.IDispatch)] object item);
    }
}
