/*
 * Describes the COM application root object, which leads to explorers, inspectors, the session
 * namespace, item creation, search and add-in collections. Members alternate between property and
 * method regions because a ComImport dual interface is called through its vtable in declaration
 * order. Reordering or inserting a member would shift every later slot and call the wrong COM
 * function. Several results are typed as object marshaled as IDispatch, leaving callers to cast
 * them.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace SolvaTra.Outlook.Common.Interop
{
    [Guid("00063001-0000-0000-C000-000000000046")]
    [ComImport, ComVisible(true), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FDispatchable)]
    public interface IApplication
    {
        #region properties

        /// <summary>
        /// Application returns this same interface type, so chained Application calls stay within
        /// it.
        /// </summary>
        [DispId(61440)]
        IApplication Application { [DispId(61440)]	get; }

        [DispId(61450)]
        OlObjectClass Class { [DispId(61450)]	get; }

        [DispId(61451)]
        INameSpace Session { [DispId(61451)]	get; }

        [DispId(61441)]
        object Parent { [DispId(61441)][return: MarshalAs(UnmanagedType.IDispatch)]	get; }

        [DispId(276)]
        object Assistant { [DispId(276), TypeLibFunc(TypeLibFuncFlags.FRestricted)]	get; }

        [DispId(12289)]
        string Name { [DispId(12289)]	get; }

        [DispId(278)]
        string Version { [DispId(278)]	get; }

        #endregion

        #region methods

        [DispId(273)]
        IExplorer ActiveExplorer();

        [DispId(274)]
        IInspector ActiveInspector();

        /// <summary>
        /// The new item comes back as an untyped IDispatch object; the caller casts it to the
        /// interface that matches itemType.
        /// </summary>
        [DispId(266)][return: MarshalAs(UnmanagedType.IDispatch)]
        object CreateItem([In]OlItemType itemType);

        /// <summary>
        /// inFolder is optional; when it is omitted, C# passes Type.Missing as the VARIANT.
        /// </summary>
        [DispId(267)][return: MarshalAs(UnmanagedType.IDispatch)]
        object CreateItemFromTemplate([In] string templatePath, [In, Optional, MarshalAs(UnmanagedType.Struct)] object inFolder);

        [DispId(277)][return: MarshalAs(UnmanagedType.IDispatch)]
        object CreateObject([In] string objectName);

        /// <summary>
        /// The namespace is requested by a type string whose accepted values are defined by the COM
        /// server.
        /// </summary>
        [DispId(272)]
        INameSpace GetNamespace([In] string type);

        [DispId(275)]
        void Quit();

        #endregion

        #region properties

        [DispId(280)]
        Office.Common.Interop.ICOMAddIns COMAddIns { [DispId(280)] get; }

        [DispId(281)]
        IExplorers Explorers { [DispId(281)] get; }

        [DispId(282)]
        IInspectors Inspectors { [DispId(282)] get; }

        [DispId(283)]
        Office.Common.Interop.ILanguageSettings LanguageSettings { [DispId(283)] get; }

        [DispId(284)]
        string ProductCode { [DispId(284)] get; }

        [DispId(285)]
        object AnswerWizard { [DispId(285), TypeLibFunc(TypeLibFuncFlags.FRestricted)] get; }

        /// <summary>
        /// FeatureInstall is the only settable member of this interface; both accessors are flagged
        /// restricted, and the value travels as a VARIANT.
        /// </summary>
        [DispId(286)]
        object FeatureInstall { [TypeLibFunc(TypeLibFuncFlags.FRestricted), DispId(286)] get; [TypeLibFunc(TypeLibFuncFlags.FRestricted), DispId(286)][param: In] set; }

        #endregion

        #region methods

        [DispId(287)][return: MarshalAs(UnmanagedType.IDispatch)]
        object ActiveWindow();

        [DispId(64098)][return: MarshalAs(UnmanagedType.IDispatch)]
        object CopyFile([In] string filePath, [In] string destFolderPath);

        /// <summary>
        /// AdvancedSearch takes a required scope string and three optional VARIANTs, and returns
        /// its result as plain object.
        /// </summary>
        [DispId(64101)]
        object AdvancedSearch([In] string scope, [In, Optional, MarshalAs(UnmanagedType.Struct)] object filter, [In, Optional, MarshalAs(UnmanagedType.Struct)] object searchSubFolders, [In, Optional, MarshalAs(UnmanagedType.Struct)] object tag);

        [DispId(64108)]
        bool IsSearchSynchronous([In] string lookInFolders);

        /// <summary>
        /// pvar is passed by reference as a VARIANT, so the COM server can write a value back into
        /// the caller's variable.
        /// </summary>
        [DispId(64072), TypeLibFunc(TypeLibFuncFlags.FRestricted)]
        void GetNewNickNames([In, MarshalAs(UnmanagedType.Struct)] ref object pvar);

        #endregion

        #region properties

        /// <summary>
        /// Reminders, Assistance and TimeZones are typed as object, so callers cast them or use
        /// late binding.
        /// </summary>
        [DispId(64153)]
        object Reminders {[DispId(64153)]get;}

        [DispId(64214)]
        string DefaultProfileName { [DispId(64214)] get; }

        [DispId(64499)]
        bool IsTrusted { [DispId(64499)] get; }

        /// <summary>
        /// Both item and the returned reference cross as IDispatch, so the caller casts the result.
        /// </summary>
        [DispId(64470)][return: MarshalAs(UnmanagedType.IDispatch)]
        object GetObjectReference([In, MarshalAs(UnmanagedType.IDispatch)] object item, [In]OlReferenceType referenceType);

        [DispId(64520)]
        object Assistance { [DispId(64520)] get; }

        [DispId(64553)]
        object TimeZones { [DispId(64553)] get; }

        #endregion
    }
}
