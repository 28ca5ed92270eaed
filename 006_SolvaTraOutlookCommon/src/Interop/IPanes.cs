namespace SolvaTra.Outlook.Common.Interop {
    
    
    /// <summary>
    ///  Represents a collection of panes in a window.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("00063009-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public interface IPanes : System.Collections.IEnumerable {
        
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
        /// DispId 0 makes this indexer the default member. Items come back as IDispatch in an
        /// object because a pane can be of several types.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(0)]
        object this[object index] {
            // The getter keeps DispId 0 and returns IDispatch, so callers must cast each pane to
            // its specific interface.
            [System.Runtime.InteropServices.DispIdAttribute(0)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
            get;
        }
    }
}
