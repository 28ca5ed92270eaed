namespace SolvaTra.Outlook.Common.Interop {
    
    
    /// <summary>
    ///  Represents the Navigation Pane object of an explorer. Used to manipulate this component.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("000630E6-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public interface INavigationPane {
        
        /// <summary>
        ///  Returns the Application object in which the specified object is available. Read-only.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61440)]
        SolvaTra.Outlook.Common.Interop.IApplication Application {
            // Member order in this dual interface must match the type library vtable, and DispIds
            // must match for late binding.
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
        ///  Collapses and uncollapses the Navigation Pane. If True, the Navigation Pane is collapsed; otherwise it's uncollapsed. Read/write.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64436)]
        bool IsCollapsed {
            // Reading this property reports whether the pane is currently collapsed.
            [System.Runtime.InteropServices.DispIdAttribute(64436)]
            get;
            // Setting this property collapses the pane or expands it again.
            [System.Runtime.InteropServices.DispIdAttribute(64436)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        ///  Returns or sets the active navigation module. To switch to a particular module within the Navigation Pane, set this property to the appropriate value. Read/write.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64437)]
        SolvaTra.Outlook.Common.Interop.INavigationModule CurrentModule {
            // The current module is returned as a module object, not as a type value. Compare its
            // NavigationModuleType to find out which module is active.
            [System.Runtime.InteropServices.DispIdAttribute(64437)]
            get;
            // Assigning a module object here switches the pane to that module. The object passed
            // in should come from this pane's Modules collection.
            [System.Runtime.InteropServices.DispIdAttribute(64437)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        ///  Specifies and returns the count of Navigation Pane modules that always appear in the Navigation Pane. Read/write.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64438)]
        int DisplayedModuleCount {
            // This value is a count of modules that always appear, not an index.
            [System.Runtime.InteropServices.DispIdAttribute(64438)]
            get;
            // The setter shares DispId 64438 with the getter.
            [System.Runtime.InteropServices.DispIdAttribute(64438)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        ///  Returns the NavigationModules (plural) object component of the Navigation Pane. The NavigationModules object components represent the Navigation Pane modules currently visible in the pane. Read-only.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64439)]
        SolvaTra.Outlook.Common.Interop.INavigationModules Modules {
            // The modules collection is a separate COM object with its own wrapper for the caller
            // to release.
            [System.Runtime.InteropServices.DispIdAttribute(64439)]
            get;
        }
    }
}
