/*
 * Binds to an existing COM account interface by its Guid. The dual flags allow calls through both
 * the vtable and IDispatch. Each DispId is the dispatch number the COM server uses for that
 * member. All members are read-only.
 */
using System;
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
    [Guid("000630C5-0000-0000-C000-000000000046")]
    [ComImport, TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IAccount
    {
        #region properties

        [DispId(61440)]
        IApplication Application { [DispId(61440)] get; }

        [DispId(61450)]
        OlObjectClass Class { [DispId(61450)] get; }

        [DispId(61451)]
        INameSpace Session { [DispId(61451)] get; }

        /// <summary>
        /// Parent comes back as a raw IDispatch object, so callers must cast it to the interface
        /// they expect.
        /// </summary>
        [DispId(61441)]
        object Parent { [DispId(61441)][return: MarshalAs(UnmanagedType.IDispatch)] get; }

        [DispId(64210)]
        OlAccountType AccountType { [DispId(64210)] get; }

        [DispId(12289)]
        string DisplayName { [DispId(12289)] get; }

        [DispId(64211)]
        string UserName { [DispId(64211)] get; }

        [DispId(64212)]
        string SmtpAddress { [DispId(64212)] get; }

        #endregion
    }
}
