/*
 * Outlook explorer event sink, declared as dispatch-only, so Outlook raises each event by DispId
 * and member order does not matter. The events come in pairs: a Before event with a by-reference
 * cancel flag, followed by a notification after the change. A handler that sets cancel to true
 * tells Outlook to stop the pending action.
 */
using SolvaTra.Outlook.Common.Interop;
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.OutlookEvents
{
	[Guid("0006300F-0000-0000-C000-000000000046")]
	[TypeLibType(4096)]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[ComImport]
	public interface IExplorerEvents
	{
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(61441)]
		void Activate();
		
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(61442)]
		void FolderSwitch();
		
		/// <summary>
		/// newFolder arrives as a raw IDispatch. cancel is in/out, so a value the handler sets is
		/// returned to Outlook.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(61443)]
		void BeforeFolderSwitch([MarshalAs(UnmanagedType.IDispatch)] [In] object newFolder, [In] [Out] ref bool cancel);
		
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(61444)]
		void ViewSwitch();
		
		/// <summary>
		/// newView is passed as a plain string with the name of the view being switched to.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall)]
		[DispId(61445)]
		void BeforeViewSwitch(string newView, [In] [Out] ref bool cancel);
		
		[DispId(61447)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void SelectionChange();
		
		[DispId(61448)]
		[MethodImpl(MethodImplOptions.InternalCall)]
		void Close();
		
		[MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
		[DispId(64014)]
		void BeforeItemCopy([In] [Out] ref bool cancel);
		
		[MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
		[DispId(64015)]
		void BeforeItemCut([In] [Out] ref bool cancel);
		
		/// <summary>
		/// clipboardContent is a VARIANT passed by reference. target is marshalled as a COM
		/// interface typed as IMAPIFolder.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
		[DispId(64016)]
		void BeforeItemPaste([In] [MarshalAs(UnmanagedType.Struct)] ref object clipboardContent, [In] [MarshalAs(UnmanagedType.Interface)] IMAPIFolder target, [In] [Out] ref bool cancel);
		
		/// <summary>
		/// item is passed as a plain object, with no marshalling hint.
		/// </summary>
		[DispId(64658)]
		[MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
		void InlineResponse(object item);
		
		[DispId(64662)]
		[MethodImpl(MethodImplOptions.InternalCall | MethodImplOptions.PreserveSig)]
		void InlineResponseClose();
	}
}
