/*
 * Read-only COM collection of address lists with a count, enumeration through IEnumerable, and a
 * default indexer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
    [Guid("00063048-0000-0000-C000-000000000046")]
    [ComImport, TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IAddressLists : IEnumerable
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

        /// <summary>
        /// DispId 0 marks the default member; the index is a VARIANT whose accepted forms are set
        /// by the COM server.
        /// </summary>
        [DispId(0)]
        IAddressList this[object index] { [DispId(0)]	get; }

        #endregion
    }
}
