/*
 * Declares two more ComImport interfaces: one for a navigation module with its name, position,
 * visibility and groups, and one for an item's collection of user-defined properties. The runtime
 * fulfils both by querying the underlying COM object for the given Guid, so declaration order must
 * match that object's slot layout.
 */
namespace SolvaTra.Outlook.Common.Interop
{
	using System;
	using System.Collections;
using System.Collections.Generic;
	using System.Runtime.InteropServices;

	using System.Runtime.CompilerServices;

// CoClass: TasksModule

[ComImport, Guid("000630EC-0000-0000-C000-000000000046"), TypeLibType((short) 4160)]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1010:CollectionsShouldImplementGenericInterface")]
	public interface ITasksModule
	{
		// Properties
		[DispId(61440)]
		IApplication Application { [return: MarshalAs(UnmanagedType.Interface)] [DispId(61440)] get; }
		[DispId(61450)]
		OlObjectClass Class { [DispId(61450)] get; }
		[DispId(61451)]
		INameSpace Session { [return: MarshalAs(UnmanagedType.Interface)] [DispId(61451)] get; }
		[DispId(61441)]
		object Parent { [return: MarshalAs(UnmanagedType.IDispatch)] [DispId(61441)] get; }
		[DispId(0xfbb9)]
		OlNavigationModuleType NavigationModuleType { [DispId(0xfbb9)] get; }
		[DispId(0x2102)]
		string Name { [return: MarshalAs(UnmanagedType.BStr)] [DispId(0x2102)] get; }
		[DispId(0xfbba)]
		int Position { [DispId(0xfbba)] get; [DispId(0xfbba)] [param: In] set; }
		[DispId(0xfbbb)]
		bool Visible { [DispId(0xfbbb)] get; [DispId(0xfbbb)] [param: In] set; }
		[DispId(0xfbbc)]
		INavigationGroups NavigationGroups { [DispId(0xfbbc)] [return: MarshalAs(UnmanagedType.Interface)] get; }
	}


	/// <summary>
	/// Inheriting IEnumerable lets callers walk the collection with foreach, with the runtime
	/// bridging the call to the COM object's enumerator.
	/// </summary>
	[ComImport, Guid("0006303D-0000-0000-C000-000000000046"), TypeLibType((short) 4160)]
	public interface IUserProperties : IEnumerable
	{
		// Properties
		[DispId(61440)]
		IApplication Application { [return: MarshalAs(UnmanagedType.Interface)] [DispId(61440)] get; }
		[DispId(61450)]
		OlObjectClass Class { [DispId(61450)] get; }
		[DispId(61451)]
		INameSpace Session { [return: MarshalAs(UnmanagedType.Interface)] [DispId(61451)] get; }
		[DispId(61441)]
		object Parent { [return: MarshalAs(UnmanagedType.IDispatch)] [DispId(61441)] get; }
		[DispId(80)]
		int Count { [DispId(80)] get; }
		/// <summary>
		/// DispId 0 makes this the default member, and because the index is passed as an object,
		/// the type of VARIANT sent is left to the caller.
		/// </summary>
		[DispId(0)]
		IUserProperty this[object index] { [return: MarshalAs(UnmanagedType.Interface)] [DispId(0)] get; }

		// Methods
		[DispId(0x66)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IUserProperty Add([In] string name, [In] OlUserPropertyType type, [In, MarshalAs(UnmanagedType.Struct)] object addToFolderFields, [In, MarshalAs(UnmanagedType.Struct)] object displayFormat);
		/// <summary>
		/// The custom argument is optional and may be omitted.
		/// </summary>
		[DispId(0x67)]
		[return: MarshalAs(UnmanagedType.Interface)]
		IUserProperty Find([In] string name, [In, Optional, MarshalAs(UnmanagedType.Struct)] object custom);
		/// <summary>
		/// Unlike the indexer, Remove accepts only an int position.
		/// </summary>
		[DispId(0x52)]
		void Remove([In] int index);
	}
}
