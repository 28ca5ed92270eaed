namespace SolvaTra.Outlook.Common.Interop {
    
    
    /// <summary>
    ///  Represents the collection of navigation groups that exist within the specified navigation pane.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("000630EF-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public interface INavigationGroups : System.Collections.IEnumerable {
        
        /// <summary>
        ///  Returns the Application object in which the specified object is available. Read-only.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61440)]
        SolvaTra.Outlook.Common.Interop.IApplication Application {
            // The member order in this dual interface must follow the type library vtable, with
            // DispIds matching for late binding. Moving a member breaks early-bound calls.
            [System.Runtime.InteropServices.DispIdAttribute(61440)]
            get;
        }
        
        /// <summary>
        ///  Returns the object's class.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61450)]
        SolvaTra.Outlook.Common.Interop.OlObjectClass Class {
            // The class value can be checked at run time to confirm the object kind before
            // casting.
            [System.Runtime.InteropServices.DispIdAttribute(61450)]
            get;
        }
        
        /// <summary>
        ///  Returns the Session object for the folder. Read-only.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61451)]
        SolvaTra.Outlook.Common.Interop.INameSpace Session {
            // Session is the same namespace object that the other interfaces in this set return
            // through DispId 61451.
            [System.Runtime.InteropServices.DispIdAttribute(61451)]
            get;
        }
        
        /// <summary>
        ///  Returns the parent object of the specified object.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61441)]
        object Parent {
            // Parent comes back as IDispatch in an object. Cast it to the expected interface
            // before use.
            [System.Runtime.InteropServices.DispIdAttribute(61441)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
            get;
        }
        
        /// <summary>
        ///  Returns the count of objects in the collection.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(80)]
        int Count {
            // DispId 80 is the Count member shared by the collection interfaces in this set.
            [System.Runtime.InteropServices.DispIdAttribute(80)]
            get;
        }
        
        /// <summary>
        /// DispId 0 makes this indexer the default member, which late-bound callers reach as the
        /// collection's value. The index is an object so that it can be a number or a name passed
        /// as a variant.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(0)]
        SolvaTra.Outlook.Common.Interop.INavigationGroup this[object index] {
            // The getter must keep DispId 0 as well, or late-bound indexing will not resolve to
            // it.
            [System.Runtime.InteropServices.DispIdAttribute(0)]
            get;
        }
        
        /// <summary>
        ///  Creates a new custom navigation group named groupDisplayName that belongs to the specified collection and returns a NavigationGroup object representing the group. Throws an exception if a group with that name already exists.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64445)]
        SolvaTra.Outlook.Common.Interop.INavigationGroup Create([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.BStr)] string groupDisplayName);
        
        /// <summary>
        ///  Deletes the specified navigation group from the specified collection of navigation groups.  Throws an exception if the group does not exist or cannot be deleted. Only custom navigation groups created by the user can be deleted.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64446)]
        void Delete([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Interface)] SolvaTra.Outlook.Common.Interop.INavigationGroup group);
        
        /// <summary>
        ///  Returns the requested group. Valid for predefined Outlook groups, as well as custom groups.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64447)]
        SolvaTra.Outlook.Common.Interop.INavigationGroup GetDefaultNavigationGroup([System.Runtime.InteropServices.In()] SolvaTra.Outlook.Common.Interop.OlGroupType defaultFolderGroup);
    }
}
