/*
 * Read-only COM collection of accounts: Count gives the size, the default indexer fetches one
 * entry, and inheriting IEnumerable lets callers iterate it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.Expando;

namespace SolvaTra.Outlook.Common.Interop
{
    [Guid("000630C4-0000-0000-C000-000000000046")]
    [ComImport, TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IAccounts : IEnumerable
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
        /// DispId 0 makes this the default member; the index travels as a VARIANT, so which index
        /// forms work is up to the COM server.
        /// </summary>
        [DispId(0)]
        IAccount this[object index] { [DispId(0)]	get; }

        #endregion
    }
}
