/*
 * COM collection of address entries offering indexed access, a positional walk, adding and
 * sorting. A ComImport dual interface is called through its vtable in declaration order. Members
 * must therefore stay in the order the COM interface defines. The DispIds here run 95, 86, 88, 87,
 * 89, 97 and do not decide that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
    [Guid("0006304A-0000-0000-C000-000000000046")]
    [ComImport, TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IAddressEntries : IEnumerable
    {
        #region properties

        [DispId(61440)]
        IApplication Application { [DispId(61440)]	get; }

        [DispId(61450)]
        OlObjectClass Class { [DispId(61450)]	get; }

        [DispId(61451)]
        INameSpace Session { [DispId(61451)]	get; }

        [DispId(61441)]
        object Parent { [DispId(61441)][return: MarshalAs(UnmanagedType.IDispatch)]	get; }

        [DispId(80)]
        int Count { [DispId(80)]	get; }

        [DispId(0)]
        IAddressEntry this[object index] { [DispId(0)]	get; }

        /// <summary>
        /// RawTable is flagged restricted and handed back as raw IUnknown, with no typed interface
        /// attached.
        /// </summary>
        [DispId(90)]
        object RawTable { [DispId(90), TypeLibFunc(TypeLibFuncFlags.FRestricted)][return: MarshalAs(UnmanagedType.IUnknown)]	get; }

        #endregion

        #region methods

        /// <summary>
        /// Omitted [Optional] object arguments are filled by C# with Type.Missing and sent as
        /// missing VARIANT parameters.
        /// </summary>
        [DispId(95)]
        IAddressEntry Add([In] string type, [In, Optional, MarshalAs(UnmanagedType.Struct)] object name, [In, Optional, MarshalAs(UnmanagedType.Struct)] object address);

        /// <summary>
        /// GetFirst, GetNext, GetPrevious and GetLast take no position argument, so the walk
        /// position lives inside the COM object rather than with the caller.
        /// </summary>
        [DispId(86)]
        IAddressEntry GetFirst();

        [DispId(88)]
        IAddressEntry GetLast();

        [DispId(87)]
        IAddressEntry GetNext();

        [DispId(89)]
        IAddressEntry GetPrevious();

        [DispId(97)]
        void Sort([In, Optional, MarshalAs(UnmanagedType.Struct)] object property, [In, Optional, MarshalAs(UnmanagedType.Struct)] object order);

        #endregion
    }
}
