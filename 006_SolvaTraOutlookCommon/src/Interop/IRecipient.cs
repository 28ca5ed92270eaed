/*
 * Declares the managed view of a COM recipient object, so that calls reach the COM server through
 * a runtime callable wrapper. The interface is imported as dual, so the order in which members are
 * declared fixes the vtable slots the wrapper calls; do not reorder, insert or remove members.
 * Each DispId names the same member for late-bound IDispatch calls.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
	[ComImport, Guid("00063045-0000-0000-C000-000000000046"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
	public interface IRecipient
	{
		[DispId(61440)]
		IApplication Application
		{
			[DispId(61440)]
			get;
		}

		[DispId(61450)]
		OlObjectClass Class
		{
			[DispId(61450)]
			get;
		}

		[DispId(61451)]
		INameSpace Session
		{
			[DispId(61451)]
			get;
		}

		[DispId(109)]
		object Parent
		{
			// The parent comes back as a raw IDispatch, so its concrete type is unknown here;
			// callers cast it or call it late-bound.
			[DispId(109)]
			[return: MarshalAs(UnmanagedType.IDispatch)]
			get;
		}

		[DispId(12291)]
		string Address
		{
			[DispId(12291)]
			get;
		}

		[DispId(121)]
		IAddressEntry AddressEntry
		{
			[DispId(121)]
			get;
			[DispId(121)]
			[param: In]
			set;
		}

		[DispId(106)]
		string AutoResponse
		{
			[DispId(106)]
			get;
			[DispId(106)]
			[param: In]
			set;
		}

		[DispId(14592)]
		OlDisplayType DisplayType
		{
			[DispId(14592)]
			get;
		}

		[DispId(61470)]
		string EntryID
		{
			[DispId(61470)]
			get;
		}

		[DispId(91)]
		int Index
		{
			[DispId(91)]
			get;
		}

		[DispId(102)]
		int MeetingResponseStatus
		{
			[DispId(102)]
			get;
		}

		[DispId(12289)]
		string Name
		{
			[DispId(12289)]
			get;
		}

		[DispId(100)]
		bool Resolved
		{
			[DispId(100)]
			get;
		}

		[DispId(118)]
		int TrackingStatus
		{
			[DispId(118)]
			get;
			[DispId(118)]
			[param: In]
			set;
		}

		[DispId(119)]
		DateTime TrackingStatusTime
		{
			[DispId(119)]
			get;
			[DispId(119)]
			[param: In]
			set;
		}

		[DispId(3093)]
		int Type
		{
			[DispId(3093)]
			get;
			[DispId(3093)]
			[param: In]
			set;
		}

		[DispId(110)]
		void Delete();

		/// <summary>
		/// completeFormat is marked optional and marshalled as a VARIANT, so it can be left out of
		/// the call; start and minPerChar are required.
		/// </summary>
		[DispId(111)]
		string FreeBusy([In] DateTime start, [In] int minPerChar, [In][Optional][MarshalAs(UnmanagedType.Struct)] object completeFormat);

		[DispId(113)]
		bool Resolve();

		[DispId(64253)]
		IPropertyAccessor PropertyAccessor
		{
			[DispId(64253)]
			get;
		}
	}
}
