/*
 * Declares the early-bound COM view of one attachment: its names, type, size, position and block
 * level, plus Delete and SaveAsFile. Instances come from IAttachments, by index or from Add, and
 * the same vtable-order rule holds, so members must keep this sequence.
 */
namespace SolvaTra.Outlook.Common.Interop
{
  using System;
  using System.ComponentModel;
  using System.Drawing;
  using System.Runtime.InteropServices;
  using System.Windows.Forms;

  [Guid("00063007-0000-0000-C000-000000000046")]
  [TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
  [ComImport]
  public interface IAttachment
  {
    [DispId(61440)]
    IApplication Application { [DispId(61440)] get; }
    [DispId(61450)]
    OlObjectClass Class { [DispId(61450)] get; }
    [DispId(61451)]
    INameSpace Session { [DispId(61451)] get; }
    [DispId(113)]
    object Parent { [DispId(113)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
    [DispId(12289)]
    string DisplayName { [DispId(12289)] get; [param: In] [DispId(12289)] set; }
    /// <summary>
    /// DisplayName is the only name with a setter; FileName and PathName can only be read.
    /// </summary>
    [DispId(14084)]
    string FileName { [DispId(14084)] get; }
    [DispId(91)]
    int Index { [DispId(91)] get; }
    [DispId(61696)]
    object MAPIOBJECT { [TypeLibFunc(TypeLibFuncFlags.FHidden)] [DispId(61696)] [return: MarshalAs(UnmanagedType.IUnknown)] get; }
    [DispId(14088)]
    string PathName { [DispId(14088)] get; }
    /// <summary>
    /// Position is writable, unlike Index, which has only a getter.
    /// </summary>
    [DispId(114)]
    int Position { [DispId(114)] get; [param: In] [DispId(114)] set; }
    [DispId(14085)]
    OlAttachmentType Type { [DispId(14085)] get; }

    [DispId(105)]
    void Delete();
    [DispId(104)]
    void SaveAsFile([In] string path);

    [DispId(64253)]
    IPropertyAccessor PropertyAccessor { [DispId(64253)] get; }
    [DispId(64489)]
    int Size { [DispId(64489)] get; }
    [DispId(64536)]
    int BlockLevel { [DispId(64536)] get; }
  }
}
