/*
 * Declares the COM selection collection, a dual interface that can be walked with foreach and
 * whose member order fixes its vtable slots.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
	[ComImport, TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable), Guid("00063087-0000-0000-C000-000000000046")]
	public interface ISelection : IEnumerable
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
		/// Unlike the recipient and store collections, items come back as plain IDispatch objects,
		/// so callers must cast each one or call it late-bound.
		/// </summary>
		[DispId(0)]
		object this[object index]
		{
			[DispId(0)]
			[return: MarshalAs(UnmanagedType.IDispatch)]
			get;
		}

		[DispId(33288)]
		OlSelectionLocation Location
		{
			[DispId(33288)]
			get;
		}
	}
}
