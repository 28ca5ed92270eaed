/*
 * Describes one COM address list: its entries, ID, index, read-only flag and name, a contacts
 * folder lookup, and further type, order and property accessor members. The properties region is
 * split and resumed because vtable binding follows declaration order. GetContactsFolder therefore
 * has to stay between Name and AddressListType.
 */
using System;
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
    [Guid("00063049-0000-0000-C000-000000000046")]
    [ComImport, TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IAddressList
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

        [DispId(256)]
        IAddressEntries AddressEntries { [DispId(256)]	get; }

        [DispId(61470)]
        string ID { [DispId(61470)]	get; }

        [DispId(91)]
        int Index { [DispId(91)]	get; }

        [DispId(61463)]
        bool IsReadOnly { [DispId(61463)]	get; }

        [DispId(12289)]
        string Name { [DispId(12289)]	get; }

        #endregion

        #region methods

        [DispId(64250)]
        IMAPIFolder GetContactsFolder();

        #endregion

        #region properties

        /// <summary>
        /// AddressListType and ResolutionOrder come back as plain int, not as an enum.
        /// </summary>
        [DispId(64237)]
        int AddressListType { [DispId(64237)]	get; }

        [DispId(64238)]
        int ResolutionOrder { [DispId(64238)]	get; }

        [DispId(64248)]
        bool IsInitialAddressList { [DispId(64248)]	get; }
        
        [DispId(64253)]
        IPropertyAccessor PropertyAccessor { [DispId(64253)]	get; }

        #endregion
    }
}
