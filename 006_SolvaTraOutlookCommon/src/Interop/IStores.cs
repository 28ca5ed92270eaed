/*
 * Declares the COM collection of stores as a dual interface that can be enumerated and whose
 * member order fixes its vtable slots.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
	[ComImport, Guid("000630C6-0000-0000-C000-000000000046"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
	public interface IStores : IEnumerable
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

		[DispId(61441)]
		object Parent
		{
			[DispId(61441)]
			[return: MarshalAs(UnmanagedType.IDispatch)]
			get;
		}

		[DispId(80)]
		int Count
		{
			[DispId(80)]
			get;
		}

		/// <summary>
		/// The default indexer takes an object index, passed as a VARIANT, and returns a typed
		/// IStore, so the items need no cast.
		/// </summary>
		[DispId(0)]
		IStore this[object index]
		{
			[DispId(0)]
			get;
		}
	}
}
