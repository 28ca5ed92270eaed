/*
 * Declares the COM collection of recipients as a dual interface whose member order fixes its
 * vtable slots. Because it is IEnumerable, it can be walked with foreach, and Add returns the new
 * IRecipient.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
	[ComImport, TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable), Guid("0006303B-0000-0000-C000-000000000046")]
	public interface IRecipients : IEnumerable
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
		/// The index is typed object, so it is passed through as a VARIANT, and the COM indexer
		/// decides which values it accepts.
		/// </summary>
		[DispId(0)]
		IRecipient this[object index]
		{
			[DispId(0)]
			get;
		}

		[DispId(111)]
		IRecipient Add([In] string name);

		[DispId(84)]
		void Remove([In] int index);

		[DispId(126)]
		bool ResolveAll();
	}
}
