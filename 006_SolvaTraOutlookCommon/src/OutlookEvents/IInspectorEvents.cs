/*
 * Inspector event sink, dispatch-only, that listens for the inspector's Close event (DispId
 * 61448).
 */
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.OutlookEvents
{
	[Guid("0006302A-0000-0000-C000-000000000046")]
	[TypeLibType(4096)]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComImport]
    public interface IInspectorEvents
	{
		[DispId(61448)]
		void Close();
    }
}
