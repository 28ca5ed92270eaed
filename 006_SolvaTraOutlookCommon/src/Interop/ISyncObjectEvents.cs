/*
 * Declares a pure IDispatch event sink, so SyncEnd is invoked through Invoke by its DispId and not
 * through a vtable slot.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), ComVisible(true), TypeLibType(TypeLibTypeFlags.FDispatchable), Guid("00063085-0000-0000-C000-000000000046")]
	public interface ISyncObjectEvents
	{
		[MethodImpl(MethodImplOptions.PreserveSig), DispId(61444)]
		void SyncEnd();
	}
}
