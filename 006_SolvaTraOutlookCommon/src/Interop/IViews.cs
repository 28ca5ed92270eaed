/*
 * Declares the COM collection of views, with Count, an indexer, and Add and Remove. Both the
 * indexer and Remove take the key as object, so the caller chooses the kind of key. Enumeration
 * goes through a custom marshaler, which lets foreach walk the COM enumerator.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
    [Guid("0006308D-0000-0000-C000-000000000046")]
    [TypeLibType(4160)]
    [ComImport]
    public interface IViews : IEnumerable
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
        IView this[object index] { [DispId(0)] get; }

        /// <summary>
        /// When saveOption is omitted, a C# caller passes 0, olViewSaveOptionThisFolderEveryone, in
        /// the same way as IView.Copy.
        /// </summary>
        [DispId(95)]
        IView Add([In] string name, [In] OlViewType viewType, [Optional] [In] OlViewSaveOption saveOption);

        [DispId(84)]
        void Remove([In] [MarshalAs(UnmanagedType.Struct)] object index);

        /// <summary>
        /// DispId -4 is the standard COM new-enum member. The custom marshaler wraps the returned
        /// IEnumVARIANT as an IEnumerator, and new hides the inherited IEnumerable.GetEnumerator.
        /// </summary>
        [DispId(-4)]
        [TypeLibFunc(64)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=1.0.5000.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }
}
