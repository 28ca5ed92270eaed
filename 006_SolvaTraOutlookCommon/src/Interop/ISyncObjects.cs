/*
 * Declares the COM collection of sync objects, a dual interface that can be enumerated and whose
 * member order fixes its vtable slots.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
	[ComImport, Guid("00063086-0000-0000-C000-000000000046"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
	public interface ISyncObjects : IEnumerable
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

		[DispId(0)]
		ISyncObject this[object index]
		{
			[DispId(0)]
			get;
		}

		/// <summary>
		/// AppFolders returns a single ISyncObject directly rather than through the indexer, so
		/// callers reach it without an index.
		/// </summary>
		[DispId(64074)]
		ISyncObject AppFolders
		{
			[DispId(64074)]
			get;
		}
	}
}
