/*
 * Declares the early-bound COM interface for one custom property on an Outlook item, bound to the
 * type library by its GUID. No InterfaceType attribute is given, so the runtime treats the
 * interface as dual and calls members through vtable slots. The members must therefore stay in
 * type-library order, or calls land in the wrong slots.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
    [Guid("00063042-0000-0000-C000-000000000046")]
    [TypeLibType(4160)]
    [DefaultMember("Value")]
    [ComImport]
    public interface IUserProperty
    {
        [DispId(61440)]
        IApplication Application { [DispId(61440)] get; }

        [DispId(61450)]
        OlObjectClass Class { [DispId(61450)] get; }

        [DispId(61451)]
        INameSpace Session { [DispId(61451)] get; }

        [DispId(61441)]
        object Parent { [DispId(61441)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }

        [DispId(103)]
        string Formula { [DispId(103)] get; [DispId(103)] [param: In] set; }

        [DispId(112)]
        string Name { [DispId(112)] get; }

        [DispId(109)]
        OlUserPropertyType Type { [DispId(109)] get; }

        [DispId(104)]
        string ValidationFormula { [DispId(104)] get; [DispId(104)] [param: In] set; }

        [DispId(105)]
        string ValidationText { [DispId(105)] get; [DispId(105)] [param: In] set; }

        /// <summary>
        /// DispId 0 makes this the default member. Struct marshalling carries a VARIANT, so the
        /// getter returns whatever kind of value Type reports, boxed as object.
        /// </summary>
        [DispId(0)]
        object Value { [DispId(0)] [return: MarshalAs(UnmanagedType.Struct)] get; [DispId(0)] [param: In] [param: MarshalAs(UnmanagedType.Struct)] set; }

        [DispId(108)]
        void Delete();

        /// <summary>
        /// TypeLibFunc(64) marks the member hidden in the type library; it is still callable.
        /// </summary>
        [DispId(64008)]
        bool IsUserProperty { [TypeLibFunc(64), DispId(64008)] get; }
    }
}
