namespace SolvaTra.Outlook.Common.Interop {

    /// <summary>
    ///  Provides access to the set of properties defined for the item.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("0006302D-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public interface IPropertyAccessor {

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
            // Parent is the item that owns this accessor, returned as IDispatch and typed as
            // object.
            [System.Runtime.InteropServices.DispIdAttribute(61441)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
            get;
        }

        /// <summary>
        ///  Returns the value of a property, given that property's schema name. Read only method.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64251)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        object GetProperty([System.Runtime.InteropServices.In()] string schemaName);

        /// <summary>
        ///  Sets a value of a property, given that property's schema name.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64252)]
        void SetProperty([System.Runtime.InteropServices.In()] string schemaName, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object value);

        /// <summary>
        ///  Returns a safe array (variant) that holds the values of each property requested in schemaNames.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64254)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        object GetProperties([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object schemaNames);

        /// <summary>
        ///  Sets the values of a collection of properties, as supplied in an array.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64255)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        object SetProperties([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object schemaNames, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object values);

        /// <summary>
        ///  Returns the local time given UTC.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64256)]
        System.DateTime UTCToLocalTime([System.Runtime.InteropServices.In()] System.DateTime value);

        /// <summary>
        ///  Returns the UTC given local time.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64257)]
        System.DateTime LocalTimeToUTC([System.Runtime.InteropServices.In()] System.DateTime value);

        /// <summary>
        ///  Returns a VT_ARRAY | VT_UI1 given a string. Characters that cannot be converted appear as question marks (?).
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64258)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        object StringToBinary([System.Runtime.InteropServices.In()] string value);

        /// <summary>
        ///  Returns a string representation of a VT_ARRAY | VT_UI1. Characters that cannot be converted appear as question marks (?).
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64259)]
        string BinaryToString([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object value);

        /// <summary>
        ///  Deletes the property from the item.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64401)]
        void DeleteProperty([System.Runtime.InteropServices.In()] string schemaName);

        /// <summary>
        ///  Deletes known properties from an item. On return, it modifies the schemaNames parameter to show which property names were actually deleted.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64402)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)]
        object DeleteProperties([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] ref object schemaNames);
    }
}
