namespace SolvaTra.Outlook.Common.Interop {
    
    
    /// <summary>
    ///  Represents a Navigation Pane module, including the Folder List, Calendar, Contacts, Journal, Mail, Notes and Tasks modules. Used to manipulate the header of a navigation module within the Navigation Pane.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("000630E8-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public interface INavigationModule {
        
        /// <summary>
        ///  Returns the Application object in which the specified object is available. Read-only.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61440)]
        SolvaTra.Outlook.Common.Interop.IApplication Application {
            // This is a dual interface, so member order must match the type library vtable and
            // DispIds must match for late binding.
            [System.Runtime.InteropServices.DispIdAttribute(61440)]
            get;
        }
        
        /// <summary>
        ///  Returns the object's class.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61450)]
        SolvaTra.Outlook.Common.Interop.OlObjectClass Class {
            // The class value allows a run-time check of the object kind.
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
        ///  Indicates the type of the Navigation Pane module.  Read-only. The value of this property can be one of the OlNavigationModuleType constants.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64441)]
        SolvaTra.Outlook.Common.Interop.OlNavigationModuleType NavigationModuleType {
            // The module type identifies which built-in module this object is, independently of
            // its display name. It is the key that GetNavigationModule on the collection takes.
            [System.Runtime.InteropServices.DispIdAttribute(64441)]
            get;
        }
        
        /// <summary>
        ///  Returns the display name of the Navigation Pane module. Read-only.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(8450)]
        string Name {
            // Name is read-only here, unlike the writable Name on a navigation group, even though
            // both use DispId 8450.
            [System.Runtime.InteropServices.DispIdAttribute(8450)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
        }
        
        /// <summary>
        ///  Sets or returns the position of the module relative to the other modules in the Navigation Pane.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64442)]
        int Position {
            // Position orders this module among the others in the pane. Changing it can shift the
            // positions of the other modules.
            [System.Runtime.InteropServices.DispIdAttribute(64442)]
            get;
            // The setter shares DispId 64442 with the getter.
            [System.Runtime.InteropServices.DispIdAttribute(64442)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        ///  Hides or shows the module in the Navigation Pane. True if the module is visible; otherwise, False. Read/write.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64443)]
        bool Visible {
            // Visible decides whether the module is shown. A module hidden this way is still
            // reachable through the modules collection.
            [System.Runtime.InteropServices.DispIdAttribute(64443)]
            get;
            // The setter shares DispId 64443 with the getter.
            [System.Runtime.InteropServices.DispIdAttribute(64443)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
    }
}
