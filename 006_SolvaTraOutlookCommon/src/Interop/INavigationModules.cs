namespace SolvaTra.Outlook.Common.Interop {
    
    
    /// <summary>
    ///  Represents the collection of Navigation Pane modules that are displayed on the navigation pane.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("000630E7-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public interface INavigationModules : System.Collections.IEnumerable {
        
        /// <summary>
        ///  Returns the Application object in which the specified object is available. Read-only.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61440)]
        SolvaTra.Outlook.Common.Interop.IApplication Application {
            // Member order in this dual interface must match the type library vtable, and DispIds
            // must stay as declared.
            [System.Runtime.InteropServices.DispIdAttribute(61440)]
            get;
        }
        
        /// <summary>
        ///  Returns the object's class.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61450)]
        SolvaTra.Outlook.Common.Interop.OlObjectClass Class {
            // The class value identifies the object kind at run time.
            [System.Runtime.InteropServices.DispIdAttribute(61450)]
            get;
        }
        
        /// <summary>
        ///  Returns the Session object for the folder. Read-only.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61451)]
        SolvaTra.Outlook.Common.Interop.INameSpace Session {
            // Session is returned through the shared DispId 61451.
            [System.Runtime.InteropServices.DispIdAttribute(61451)]
            get;
        }
        
        /// <summary>
        ///  Returns the parent object of the specified object.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61441)]
        object Parent {
            // Parent is an IDispatch reference typed as object, and callers must cast it.
            [System.Runtime.InteropServices.DispIdAttribute(61441)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
            get;
        }
        
        /// <summary>
        ///  Returns the count of objects in the collection.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(80)]
        int Count {
            // Count uses the shared collection DispId 80.
            [System.Runtime.InteropServices.DispIdAttribute(80)]
            get;
        }
        
        /// <summary>
        /// DispId 0 makes this indexer the collection's default member. The object index is passed
        /// to the callee as a variant.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(0)]
        SolvaTra.Outlook.Common.Interop.INavigationModule this[object index] {
            // The getter must keep DispId 0 for late-bound indexing to resolve.
            [System.Runtime.InteropServices.DispIdAttribute(0)]
            get;
        }
        
        /// <summary>
        ///  Returns the NavigationModule object of the specified type. Read-only.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64440)]
        SolvaTra.Outlook.Common.Interop.INavigationModule GetNavigationModule([System.Runtime.InteropServices.In()] SolvaTra.Outlook.Common.Interop.OlNavigationModuleType moduleType);
    }
}
