namespace SolvaTra.Outlook.Common.Interop {
    
    
    /// <summary>
    ///  Represents a custom navigation group. Custom navigation groups include all Favorite Folders navigation groups, as well as custom navigation groups that the user creates.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("000630F0-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public interface INavigationGroup {
        
        /// <summary>
        ///  Returns the Application object in which the specified object is available. Read-only.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61440)]
        SolvaTra.Outlook.Common.Interop.IApplication Application {
            // Each accessor repeats the property's DispId so that late-bound calls through
            // IDispatch reach the same member as the vtable call. Because the interface is dual,
            // the order of members here must also match the vtable layout of the type library.
            // Reordering, inserting or removing a member shifts every later slot, so an
            // early-bound call would invoke the wrong method.
            [System.Runtime.InteropServices.DispIdAttribute(61440)]
            get;
        }
        
        /// <summary>
        ///  Returns the object's class.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61450)]
        SolvaTra.Outlook.Common.Interop.OlObjectClass Class {
            // The class value identifies the kind of object at run time. It can be checked before
            // casting an object obtained as a plain object or IDispatch.
            [System.Runtime.InteropServices.DispIdAttribute(61450)]
            get;
        }
        
        /// <summary>
        ///  Returns the Session object for the folder. Read-only.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61451)]
        SolvaTra.Outlook.Common.Interop.INameSpace Session {
            // The standard members Application, Class, Session and Parent use the same DispIds
            // (61440, 61450, 61451, 61441) on every interface in this set. Keep those numbers
            // unchanged when adding interfaces.
            [System.Runtime.InteropServices.DispIdAttribute(61451)]
            get;
        }
        
        /// <summary>
        ///  Returns the parent object of the specified object.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61441)]
        object Parent {
            // Parent is marshalled as IDispatch and typed as object, so callers must cast it or
            // query it for the interface they expect.
            [System.Runtime.InteropServices.DispIdAttribute(61441)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
            get;
        }
        
        /// <summary>
        ///  Returns the group type of the specified navigation group. Read-only. The value of this property can be one of the OlGroupType constants.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64448)]
        SolvaTra.Outlook.Common.Interop.OlGroupType GroupType {
            // The group type tells predefined groups apart from custom ones. Only custom groups
            // can be passed to the Delete method of the groups collection.
            [System.Runtime.InteropServices.DispIdAttribute(64448)]
            get;
        }
        
        /// <summary>
        ///  Returns the collection of navigation folders that appear in the specified navigation group.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64449)]
        SolvaTra.Outlook.Common.Interop.INavigationFolders NavigationFolders {
            // The returned collection is a separate COM object, and each access hands out a new
            // runtime callable wrapper for the caller to release.
            [System.Runtime.InteropServices.DispIdAttribute(64449)]
            get;
        }
        
        /// <summary>
        ///  Specifies the name of a navigation group. Read/write.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(8450)]
        string Name {
            // The getter returns a BSTR, which the marshaller converts to a managed string and
            // frees. The setter below passes the managed string in as a BSTR the callee does not
            // own.
            [System.Runtime.InteropServices.DispIdAttribute(8450)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            get;
            // The In attribute marks the value as passed only into the callee, so nothing is
            // copied back after the call.
            [System.Runtime.InteropServices.DispIdAttribute(8450)]
            [param: System.Runtime.InteropServices.In()]
            [param: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)]
            set;
        }
        
        /// <summary>
        ///  Returns the position of the navigation group relative to the other navigation groups in the Navigation Pane.  Setting the value of the Position property of a navigation group causes the other navigation groups to shift and take a different position in the Navigation Pane.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64455)]
        int Position {
            // Setting a new position renumbers the other groups. A position read earlier from
            // another group may be stale after this setter runs.
            [System.Runtime.InteropServices.DispIdAttribute(64455)]
            get;
            // This setter shares DispId 64455 with the getter. Only the accessor kind tells a
            // property put apart from a property get.
            [System.Runtime.InteropServices.DispIdAttribute(64455)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
    }
}
