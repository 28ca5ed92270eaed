/*
 * Imports a folder's item collection, which supports lookup, adding, removing, filtering with Find
 * and Restrict, sorting, column setup and cursor-style stepping. Items come back as IDispatch
 * objects, so callers cast them to the item interface they expect. Find and FindNext, like
 * GetFirst through GetPrevious, keep their position inside the collection object. Each such
 * sequence must therefore run on the same reference.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.CustomMarshalers;

namespace SolvaTra.Outlook.Common.Interop
{
    [ComImport]
    [Guid("00063041-0000-0000-C000-000000000046")]
    [TypeLibType((short)0x1040)]
    public interface IItems : IEnumerable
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
        [DispId(0)]
        object this[object index] { [DispId(0)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(90)]
        object RawTable { [TypeLibFunc((short)0x40), DispId(90)] [return: MarshalAs(UnmanagedType.IUnknown)] get; }
        [DispId(0xce)]
        bool IncludeRecurrences { [DispId(0xce)] get; [DispId(0xce)] [param: In] set; }
        /// <summary>
        /// DispId -4 is the standard new-enumerator id, and the custom marshaler turns the returned
        /// IEnumVARIANT into an IEnumerator. The new keyword hides IEnumerable.GetEnumerator, so
        /// foreach binds to this method.
        /// </summary>
        [DispId(-4)]
        [TypeLibFunc((short)0x41)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(EnumeratorToEnumVariantMarshaler))]
        new IEnumerator GetEnumerator();

        // Methods
        [DispId(0x5f)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object Add([In, MarshalAs(UnmanagedType.Struct), Optional] object type);
        [DispId(0x62)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object Find([In] string filter);
        [DispId(0x63)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object FindNext();
        [DispId(0x56)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object GetFirst();
        [DispId(0x58)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object GetLast();
        [DispId(0x57)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object GetNext();
        [DispId(0x59)]
        [return: MarshalAs(UnmanagedType.IDispatch)]
        object GetPrevious();
        [DispId(0x54)]
        void Remove([In] int index);
        [DispId(0x5d)]
        void ResetColumns();
        /// <summary>
        /// Unlike Find, which returns a single item, Restrict returns another IItems.
        /// </summary>
        [DispId(100)]
        IItems Restrict([In] string filter);
        [DispId(0x5c)]
        void SetColumns([In] string columns);
        /// <summary>
        /// property names the sort key, and descending is an optional VARIANT flag.
        /// </summary>
        [DispId(0x61)]
        void Sort([In] string property, [MarshalAs(UnmanagedType.Struct), Optional, In] object descending);
    }
}
