/*
 * Declares the COM collection of categories, each returned as an ICategory. Items are read through
 * Count and the default indexer, added by name with an optional color and shortcut key, and
 * removed through a VARIANT index.
 */
namespace SolvaTra.Outlook.Common.Interop
{
  using System;
  using System.Collections;
  using System.Runtime.InteropServices;
  using System.Windows.Forms;

  [Guid("000630E4-0000-0000-C000-000000000046")]
  [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
  [ComImport]
  public interface ICategories : IEnumerable
  {
    [DispId(61440)]
    IApplication Application { [DispId(61440)] get; }
    [DispId(61450)]
    OlObjectClass Class { [DispId(61450)] get; }
    [DispId(61451)]
    INameSpace Session { [DispId(61451)] get; }
    [DispId(61441)]
    object Parent { [DispId(61441)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
    [DispId(80)]
    int Count { [DispId(80)] get; }
    [DispId(0)]
    ICategory this[object index] { [DispId(0)] get; }

    [DispId(95)]
    ICategory Add([In] string name, [In, Optional, MarshalAs(UnmanagedType.Struct)] object color, [In, Optional, MarshalAs(UnmanagedType.Struct)] object shortcutKey);
    /// <summary>
    /// Unlike IAttachments.Remove, which takes an int, this index is a VARIANT, so it isn't limited
    /// to numbers.
    /// </summary>
    [DispId(82)]
    void Remove([In, MarshalAs(UnmanagedType.Struct)] object index);
  }
}
