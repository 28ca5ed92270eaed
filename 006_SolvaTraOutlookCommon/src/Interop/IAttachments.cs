/*
 * Declares the COM collection reached through IAppointmentItem.Attachments. Count and the default
 * indexer read it, Add creates an attachment from a source object, and Remove deletes one by int
 * index.
 */
namespace SolvaTra.Outlook.Common.Interop
{
  using System;
  using System.Collections;
  using System.Windows.Forms;
  using System.Runtime.InteropServices;

  [Guid("0006303C-0000-0000-C000-000000000046")]
  [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
  [ComImport]
  public interface IAttachments : IEnumerable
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
    /// <summary>
    /// DispId 0 makes the indexer the collection's default member; its index is an object, passed
    /// as a VARIANT.
    /// </summary>
    [DispId(0)]
    IAttachment this[object index] { [DispId(0)] get; }

    /// <summary>
    /// Only source is required; type, position and displayName are optional VARIANTs that callers
    /// can pass as Type.Missing.
    /// </summary>
    [DispId(101)]
    IAttachment Add([In, MarshalAs(UnmanagedType.Struct)] object source, [In, Optional, MarshalAs(UnmanagedType.Struct)] object type, [In, Optional, MarshalAs(UnmanagedType.Struct)] object position, [In, Optional, MarshalAs(UnmanagedType.Struct)] object displayName);
    [DispId(84)]
    void Remove([In] int index);
  }
}
