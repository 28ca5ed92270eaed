/*
 * Declares the early-bound dual COM interface for one Outlook view, bound to the type library by
 * its GUID. Settings such as Filter, XML or LockUserChanges are exposed as properties next to the
 * Apply, Save, Reset and Delete methods. Calls go through vtable slots, so member order must match
 * the type library.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
    [Guid("00063095-0000-0000-C000-000000000046")]
    [TypeLibType(4160)]
    [DefaultMember("Name")]
    [ComImport]
    public interface IView
    {
        [DispId(61440)]
        IApplication Application { [DispId(61440)] get; }

        [DispId(61450)]
        OlObjectClass Class { [DispId(61450)] get; }

        [DispId(61451)]
        INameSpace Session { [DispId(61451)] get; }

        [DispId(61441)]
        object Parent { [DispId(61441)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }

        [DispId(407)]
        void Apply();

        /// <summary>
        /// saveOption is marked Optional with no default value, so a C# caller that omits it passes
        /// default(OlViewSaveOption), which is 0, olViewSaveOptionThisFolderEveryone.
        /// </summary>
        [DispId(61490)]
        IView Copy([In] string name, [Optional] [In] OlViewSaveOption saveOption);

        [DispId(61514)]
        void Delete();

        [DispId(64068)]
        void Reset();

        [DispId(61512)]
        void Save();

        [DispId(64065)]
        string Language { [DispId(64065)] get; [DispId(64065)] [param: In] set; }

        [DispId(64064)]
        bool LockUserChanges { [DispId(64064)] get; [DispId(64064)] [param: In] set; }

        /// <summary>
        /// Name carries DispId 0, so late-bound access to the view without a member name reads or
        /// writes Name.
        /// </summary>
        [DispId(0)]
        string Name { [DispId(0)] get; [DispId(0)] [param: In] set; }

        [DispId(64063)]
        OlViewSaveOption SaveOption { [DispId(64063)] get; }

        [DispId(64062)]
        bool Standard { [DispId(64062)] get; }

        [DispId(404)]
        OlViewType ViewType { [DispId(404)] get; }

        [DispId(64060)]
        string XML { [DispId(64060)] get; [DispId(64060)] [param: In] set; }

        /// <summary>
        /// A DateTime argument is marshalled across COM as an OLE Automation DATE value.
        /// </summary>
        [DispId(64054)]
        void GoToDate([In] DateTime date);

        [DispId(409)]
        string Filter { [DispId(409)] get; [DispId(409)] [param: In] set; }
    }
}
