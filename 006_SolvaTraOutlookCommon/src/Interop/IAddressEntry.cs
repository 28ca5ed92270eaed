/*
 * Describes a single address entry COM object: name, type and address, all settable. It also gives
 * manager, members, contact, property accessor and free/busy lookups, plus Delete, Details and
 * Update actions. Several members return plain object, so callers cast those results themselves.
 * Calls are bound through the vtable by declaration order, so new or moved members shift every
 * later slot.
 */
using System;
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
    [Guid("0006304B-0000-0000-C000-000000000046")]
    [ComImport, TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IAddressEntry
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

        [DispId(12291)]
        string Address { [DispId(12291)]	get; [DispId(12291)][param: In]	set; }

        [DispId(14592)]
        OlDisplayType DisplayType { [DispId(14592)]	get; }

        [DispId(61470)]
        string ID { [DispId(61470)]	get; }

        [DispId(771)]
        IAddressEntry Manager { [DispId(771), TypeLibFunc(TypeLibFuncFlags.FRestricted)]	get; }

        /// <summary>
        /// MAPIOBJECT crosses as raw IUnknown in both directions, carrying no typed interface.
        /// </summary>
        [DispId(61696)]
        object MAPIOBJECT { [DispId(61696), TypeLibFunc(TypeLibFuncFlags.FRestricted)][return: MarshalAs(UnmanagedType.IUnknown)]	get; [DispId(61696), TypeLibFunc(TypeLibFuncFlags.FRestricted)][param: In, MarshalAs(UnmanagedType.IUnknown)]	set; }

        [DispId(772)]
        IAddressEntries Members { [DispId(772), TypeLibFunc(TypeLibFuncFlags.FRestricted)]	get; }

        [DispId(12289)]
        string Name { [DispId(12289)]	get; [DispId(12289)][param: In]	set; }

        [DispId(12290)]
        string Type { [DispId(12290)]	get; [DispId(12290)][param: In]	set; }

        #endregion

        #region methods

        [DispId(770)]
        void Delete();

        [DispId(769)]
        void Details([In, Optional, MarshalAs(UnmanagedType.Struct)] object hWnd);

        /// <summary>
        /// start is marshaled as a COM date, minPerChar and the optional completeFormat pass
        /// through unchanged, and the layout of the returned string is set by the COM server.
        /// </summary>
        [DispId(774)]
        string GetFreeBusy([In] DateTime start, [In] int minPerChar, [In, Optional, MarshalAs(UnmanagedType.Struct)] object completeFormat);

        /// <summary>
        /// Both arguments are optional VARIANTs; omitting them sends Type.Missing and leaves the
        /// defaults to the COM server.
        /// </summary>
        [DispId(768)]
        void Update([In, Optional, MarshalAs(UnmanagedType.Struct)] object makePermanent, [In, Optional, MarshalAs(UnmanagedType.Struct)] object refresh);

        [DispId(775), TypeLibFunc(TypeLibFuncFlags.FRestricted)]
        void UpdateFreeBusy();

        [DispId(64240)]
        IContactItem GetContact();

        /// <summary>
        /// Returned as object, like GetExchangeDistributionList, since no typed interface is
        /// declared for it here; callers cast the result.
        /// </summary>
        [DispId(64241)]
        object GetExchangeUser();
        
        [DispId(64242)]
        OlAddressEntryUserType AddressEntryUserType { [DispId(64242)]	get; }

        [DispId(64239)]
        object GetExchangeDistributionList();
        
        [DispId(64253)]
        IPropertyAccessor PropertyAccessor { [DispId(64253)]	get; }

        #endregion
    }
}
