/*
 * Declares the COM store object: its identifying strings, flags for the kind of store, and entry
 * points into its folders, rules and properties. It is imported as dual, so the order of
 * declarations fixes the vtable slots and must be kept as it is. That order includes methods
 * placed between properties, such as GetRootFolder and GetSearchFolders coming before IsOpen.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
	[ComImport, TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable), Guid("000630C7-0000-0000-C000-000000000046")]
	public interface IStore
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

		[DispId(12289)]
		string DisplayName
		{
			[DispId(12289)]
			get;
		}

		[DispId(12552)]
		string StoreID
		{
			[DispId(12552)]
			get;
		}

		[DispId(64218)]
		OlExchangeStoreType ExchangeStoreType
		{
			[DispId(64218)]
			get;
		}

		[DispId(64221)]
		string FilePath
		{
			[DispId(64221)]
			get;
		}

		[DispId(64222)]
		bool IsCachedExchange
		{
			[DispId(64222)]
			get;
		}

		[DispId(64223)]
		bool IsDataFileStore
		{
			[DispId(64223)]
			get;
		}

		[DispId(64219)]
		IMAPIFolder GetRootFolder();

		[DispId(64220)]
		IFolders GetSearchFolders();

		[DispId(64224)]
		bool IsOpen
		{
			[DispId(64224)]
			get;
		}

		[DispId(61696)]
		object MAPIOBJECT
		{
			// The hidden getter returns a raw IUnknown pointer rather than a typed interface, so
			// callers must supply their own interface to use it.
			[DispId(61696), TypeLibFunc(TypeLibFuncFlags.FHidden)]
			[return: MarshalAs(UnmanagedType.IUnknown)]
			get;
		}

		/// <summary>
		/// The result is an untyped object, so callers cast it themselves.
		/// </summary>
		[DispId(64265)]
		object GetRules();

		[DispId(64253)]
		IPropertyAccessor PropertyAccessor
		{
			[DispId(64253)]
			get;
		}

		[DispId(8456)]
		IMAPIFolder GetSpecialFolder([In] OlSpecialFolders folderType);

		[DispId(64532)]
		bool IsInstantSearchEnabled
		{
			[DispId(64532)]
			get;
		}
	}
}
