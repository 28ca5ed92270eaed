/*
 * Imports the property collection of an item, covering count, lookup, adding a typed user
 * property, removing and enumeration. Enumeration uses the standard DispId -4, and a custom
 * marshaler named by string turns the COM enumerator into an IEnumerator. The new GetEnumerator
 * hides IEnumerable's, so foreach binds to it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
    [ComImport]
    [Guid("000630A8-0000-0000-C000-000000000046")]
    [TypeLibType((short)0x1040)]
    public interface IItemProperties : IEnumerable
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
        /// This is the default member, and its index is a VARIANT, so a 1-based position or a
        /// property name can be passed.
        /// </summary>
        [DispId(0)]
        IItemProperty this[object Index] { [DispId(0)] get; }

        // Methods
        [DispId(-4), TypeLibFunc((short)0x40)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
        /// <summary>
        /// Only name and type are required, and the two trailing VARIANT arguments may be omitted.
        /// </summary>
        [DispId(0x66)]
        IItemProperty Add([In] string name, [In] OlUserPropertyType type, [In, Optional, MarshalAs(UnmanagedType.Struct)] object addToFolderFields, [In, MarshalAs(UnmanagedType.Struct), Optional] object displayFormat);
        /// <summary>
        /// Remove takes only a position, unlike the indexer, which also accepts a name.
        /// </summary>
        [DispId(0x52)]
        void Remove([In] int index);
    }
}
