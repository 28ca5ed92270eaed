/*
 * Declares a managed view of an existing COM category object so code can read and change it
 * through the runtime's COM interop. The interface is imported rather than implemented, so callers
 * get instances from other COM calls and cast them to this type. The runtime then routes each
 * property access either through the vtable or through IDispatch by the listed dispatch
 * identifiers. Name, Color and ShortcutKey can be read and written, while every other property is
 * read-only.
 */
namespace SolvaTra.Outlook.Common.Interop
{
    using System.Runtime.InteropServices;
    
    
    /// <summary>
    /// The GUID is the interface ID the runtime asks the COM object for when it is cast to this
    /// type. The dual and dispatchable flags allow both early-bound vtable calls and late-bound
    /// IDispatch calls.
    /// </summary>
    [System.Runtime.InteropServices.GuidAttribute("000630E3-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public interface ICategory
    {
        
        /// <summary>
        /// In a ComImport interface the declaration order of members fixes their vtable slots, so
        /// reordering or inserting members would send early-bound calls to the wrong methods. The
        /// DispId values serve only the IDispatch path.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61440)]
        IApplication Application
        {
            [System.Runtime.InteropServices.DispIdAttribute(61440)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(61450)]
        OlObjectClass Class
        {
            [System.Runtime.InteropServices.DispIdAttribute(61450)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(61451)]
        INameSpace Session
        {
            [System.Runtime.InteropServices.DispIdAttribute(61451)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(61441)]
        object Parent
        {
            // The parent is marshalled as an IDispatch pointer and surfaces as a plain object, so
            // callers must cast it or use late binding.
            [System.Runtime.InteropServices.DispIdAttribute(61441)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(8450)]
        string Name
        {
            [System.Runtime.InteropServices.DispIdAttribute(8450)]
            get;
            // The In attribute marshals the new value into the call only; nothing is copied back
            // to the caller.
            [System.Runtime.InteropServices.DispIdAttribute(8450)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(64419)]
        int Color
        {
            [System.Runtime.InteropServices.DispIdAttribute(64419)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(64419)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(64420)]
        int ShortcutKey
        {
            [System.Runtime.InteropServices.DispIdAttribute(64420)]
            get;
            [System.Runtime.InteropServices.DispIdAttribute(64420)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(64464)]
        string CategoryID
        {
            [System.Runtime.InteropServices.DispIdAttribute(64464)]
            get;
        }
        
        /// <summary>
        /// OLE_COLOR values are packed as 0x00BBGGRR, so pure red reads as 0x000000FF. This
        /// property and the two gradient colours below expose only a getter.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64539)]
        [System.Runtime.InteropServices.ComAliasNameAttribute("stdole.OLE_COLOR")]
        uint CategoryBorderColor
        {
            [System.Runtime.InteropServices.DispIdAttribute(64539)]
            [return: System.Runtime.InteropServices.ComAliasNameAttribute("stdole.OLE_COLOR")]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(64540)]
        [System.Runtime.InteropServices.ComAliasNameAttribute("stdole.OLE_COLOR")]
        uint CategoryGradientTopColor
        {
            [System.Runtime.InteropServices.DispIdAttribute(64540)]
            [return: System.Runtime.InteropServices.ComAliasNameAttribute("stdole.OLE_COLOR")]
            get;
        }
        
        [System.Runtime.InteropServices.DispIdAttribute(64541)]
        [System.Runtime.InteropServices.ComAliasNameAttribute("stdole.OLE_COLOR")]
        uint CategoryGradientBottomColor
        {
            [System.Runtime.InteropServices.DispIdAttribute(64541)]
            [return: System.Runtime.InteropServices.ComAliasNameAttribute("stdole.OLE_COLOR")]
            get;
        }
    }
}
