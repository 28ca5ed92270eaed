/*
 * Declares a dual COM interface for a sync object, and its member order fixes the vtable slots.
 * Start and Stop are its only methods; the other members only read the object's name and context.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
	[ComImport, TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable), Guid("00063083-0000-0000-C000-000000000046")]
	public interface ISyncObjectInterface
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

		[DispId(8448)]
		string Name
		{
			[DispId(8448)]
			get;
		}

		[DispId(8449)]
		void Start();

		[DispId(8450)]
		void Stop();
	}
}
