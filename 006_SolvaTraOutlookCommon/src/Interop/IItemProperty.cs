/*
 * Imports one property of an Outlook item, giving its name, type, value, formulas and validation
 * text, whether it is user-defined, and a way to delete it.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;

namespace SolvaTra.Outlook.Common.Interop
{
    /// <summary>
    /// DefaultMember names Value, which matches Value's DispId 0, so late-bound code that reads the
    /// object itself gets the value.
    /// </summary>
    [ComImport]
    [DefaultMember("Value")]
    [TypeLibType((short)0x1040)]
    [Guid("000630A7-0000-0000-C000-000000000046")]
    public interface IItemProperty
    {
        [DispId(0xf000)]
        IApplication Application { [DispId(0xf000)] get; }
        [DispId(0xf00a)]
        OlObjectClass Class { [DispId(0xf00a)] get; }
        [DispId(0xf00b)]
        INameSpace Session { [DispId(0xf00b)] get; }
        [DispId(0xf001)]
        object Parent { [DispId(0xf001)] [return: MarshalAs(UnmanagedType.IDispatch)] get; }
        [DispId(0x67)]
        string Formula { [TypeLibFunc((short)0x40), DispId(0x67)] get; [TypeLibFunc((short)0x40), DispId(0x67)] [param: In] set; }
        [DispId(0x70)]
        string Name { [DispId(0x70)] get; }
        /// <summary>
        /// Type has no setter, so a property's type is fixed once IItemProperties.Add has been
        /// given it.
        /// </summary>
        [DispId(0x6d)]
        OlUserPropertyType Type { [DispId(0x6d)] get; }
        [DispId(0x68)]
        string ValidationFormula { [DispId(0x68), TypeLibFunc((short)0x40)] get; [DispId(0x68), TypeLibFunc((short)0x40)] [param: In] set; }
        [DispId(0x69)]
        string ValidationText { [TypeLibFunc((short)0x40), DispId(0x69)] get; [TypeLibFunc((short)0x40), DispId(0x69)] [param: In] set; }
        /// <summary>
        /// Value travels as a VARIANT in both directions, so callers should check its runtime type
        /// against Type.
        /// </summary>
        [DispId(0)]
        object Value { [DispId(0)] [return: MarshalAs(UnmanagedType.Struct)] get; [DispId(0)] [param: In, MarshalAs(UnmanagedType.Struct)] set; }
        [DispId(0x6c), TypeLibFunc((short)0x40)]
        void Delete();
        [DispId(0xfa08)]
        bool IsUserProperty { [DispId(0xfa08)] get; }
    }
}
