/*
 * Imports a folder's subfolder collection, covering count, lookup, adding and removing subfolders,
 * and stepping through them.
 */
using System;
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
    [ComImport]
    [TypeLibType((short)0x1040)]
    [Guid("00063040-0000-0000-C000-000000000046")]
    public interface IFolders
    {
        [DispId(0xf000)]
        IApplication Application { [DispId(0xf000)] get; }
        [DispId(0xf00a)]
        OlObjectClass Class { [DispId(0xf00a)] get; }
        [DispId(0xf00b)]
        INameSpace Session { [DispId(0xf00b)] get; }
        [DispId(0xf001)]
        object Parent { [DispId(0xf001)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(80)]
        int Count { [DispId(80)] get; }
        /// <summary>
        /// The index is a VARIANT, so a 1-based position or a folder name can be passed. Remove
        /// below accepts only an int position.
        /// </summary>
        [DispId(0x51)]
        IMAPIFolder Item([In, MarshalAs(UnmanagedType.Struct)] object index);
        [DispId(90)]
        object RawTable { [DispId(90), TypeLibFunc((short)0x40)] [return: MarshalAs(UnmanagedType.IUnknown)] get; }
        [DispId(0x5f)]
        IMAPIFolder Add([In] string name, [In, Optional, MarshalAs(UnmanagedType.Struct)] object type);
        [DispId(0x56)]
        IMAPIFolder GetFirst();
        [DispId(0x58)]
        IMAPIFolder GetLast();
        /// <summary>
        /// GetNext and GetPrevious move on from the position the collection object last returned. A
        /// walk therefore starts with GetFirst or GetLast on the same IFolders reference.
        /// </summary>
        [DispId(0x57)]
        IMAPIFolder GetNext();
        [DispId(0x59)]
        IMAPIFolder GetPrevious();
        [DispId(0x54)]
        void Remove([In] int index);
    }
}
