namespace SolvaTra.Outlook.Common.Interop
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    ///  The Outlook.Interop.MAPIFolder class represents a folder (except Search folders--see SearchFolder)
    ///   used to store Outlook information type.Members of this class return a MAPIFolder object.
    /// </summary>

    [ComImport]
    [Guid("00063006-0000-0000-C000-000000000046")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FDual)]
    public interface IMAPIFolder {
        #region IMAPIFolder Properties

        /// <summary>
        /// Returns an Application object that represents the Microsoft Outlook application. Read-only.
        /// </summary>
        
        IApplication Application{
            // Because the interface is a ComImport dual interface, calls bind through vtable slots
            // in declaration order, not by DispId. Inserting, removing or reordering members here
            // shifts every later slot and calls the wrong method.
            [DispId(61440)]get;
        }

        /// <summary>
        /// Returns an OlObjectClass value that indicates the object's class. 
        /// Read-only. For a list of object classes, see the constants in the OlObjectClass enumeration. 
        /// Constant is 'olFolder'.
        /// </summary>
        
        OlObjectClass Class{
            // The value is cast to the OlObjectClass enum without checking. A number outside the
            // enum's defined members still arrives as that raw number.
            [DispId(61450)]get;
        }

        /// <summary>
        /// Returns a NameSpace object that represents the MAPI namespace. Read-only.
        /// </summary>

        INameSpace Session {
            // Ids in the 61440 range are shared by many Outlook object interfaces for common
            // members like Application, Class and Session, so these values must not be renumbered
            // per interface.
            [DispId(61451)]get;
        }

        /// <summary>
        /// Returns a value that indicates the container of the folder or store. If there is no ParentFolder 
        /// (typically, for a root folder), returns nothing. Read-only Object.
        /// </summary>
        
        object Parent{
            // The container can be another folder or the namespace, so the result stays typed as
            // object and is marshaled as IDispatch. Callers must test its runtime type, and must
            // handle null for a root folder.
            [DispId(61441)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        } 
  
        /// <summary>
        /// Returns the Microsoft Outlook item type designated as the default for this folder.
        /// Read-only.
        /// </summary>

        OlItemType DefaultItemType {
            // The returned number maps onto OlItemType as-is. An unknown value is not rejected.
            [DispId(12550)]get;
        }

        /// <summary>
        /// Returns a string that represents the default message class of an item in the specified folder.
        /// Read-only.
        /// </summary>

        string DefaultMessageClass {
            // The getter only, with no setter, makes the property read-only from the add-in side.
            [DispId(12551)]get;
        }

        /// <summary>
        /// Gets or sets a String indicating the description of the object (provided by the item's creator).
        /// For all MAPIFolder objects, this field is user-defined.
        /// </summary>

        string Description {
            // Description is writable, so it has both accessors under one DispId.
            [DispId(12292)]get;
            // The setter must keep the same DispId as the getter so both halves address one
            // dispatch property.
            [DispId(12292)]set;
        }

        /// <summary>
        /// Returns String representing a unique identifier for this folder.
        /// Read-only.
        /// </summary>

        string EntryID {
            // Read-only identifier. Together with StoreID it identifies the folder, so code that
            // persists a folder reference needs both values.
            [DispId(61470)]get;
        }
        
        /// <summary>
        /// Returns a Folders collection that represents the subfolders contained within the folder. Read-only.
        /// </summary>

        IFolders Folders {
            // Each read returns a collection wrapper. Holding it keeps a COM reference alive until
            // it is released.
            [DispId(8451)]get;
        }

        /// <summary>
        /// Returns an Items collection that identifies all the Microsoft Outlook items contained within the folder.
        /// Read-only.
        /// </summary>

        IItems Items { 
            // As with Folders, the returned collection is a COM object whose lifetime follows the
            // runtime callable wrapper.
            [DispId(12544)]get;
        }

        /// <summary>
        ///  Gets or sets a String representing the name that displays in the user interface.
        /// </summary>

        string Name {
            // Getter and setter are declared as separate accessors on one DispId, which is how a
            // dual interface exposes a read-write property.
            [DispId(12289)]get;

            // Shares DispId 12289 with the getter. Giving the setter a different id would make it
            // a separate dispatch member.
            [DispId(12289)]set;
        }

        /// <summary>
        /// Returns a String that identifies the message store associated with the folder.
        ///  Read-only.
        /// </summary>

        string StoreID {
            // Read-only. It pairs with EntryID when a folder has to be found again in a specific
            // store.
            [DispId(12552)]get;
        }

        /// <summary>
        /// Returns an Integer that indicates how many messages in the folder have not been read. 
        /// Read-only.
        /// </summary>

        [DispId(13827)]
        int UnReadItemCount { get; }
        #endregion
       

        #region IMAPIFolder Methods

        /// <summary>
        /// Copies a folder to a specified folder and returns the resulting copy as a MAPIFolder object.
        /// The MAPIFolder object representing the copy of the original folder.
        /// </summary>

        [DispId(61490)]
        IMAPIFolder CopyTo([In] IMAPIFolder destinationFolder);

        /// <summary>
        /// Removes a folder (and all of its contents, including subfolders if it has any)
        /// </summary>

        [DispId(61509)]
        void Delete();

        /// <summary>
        /// Displays a folder in its own window.
        /// </summary>

        [DispId(12548)]
        void Display();

        /// <summary>
        /// Returns an Explorer object that represents the visual window used to display the folder's 
        /// contents in a folder view.
        /// </summary>

        [DispId(12545)]
        IExplorer GetExplorer([In, Optional, MarshalAs(UnmanagedType.Struct)] object displayMode);

        /// <summary>
        /// Moves a folder to a specified folder.
        ///  </summary>

        [DispId(61492)]
        void MoveTo([In] IMAPIFolder destinationFolder);

        #endregion

        #region IMAPIFolder Properties and Methods for Web Content

        /// <summary>
        /// Gets the User permission Object
        /// </summary>

        [DispId(12561)]
        object UserPermissions{
            // The DispId here repeats the one on the property itself. The hidden flag marks the
            // accessor as hidden in the type library and does not change marshaling.
            [DispId(12561)]
            [TypeLibFunc(TypeLibFuncFlags.FHidden)]
            [return: MarshalAs(UnmanagedType.IDispatch)]
            get;
        }
        
        /// <summary>
        /// Gets or sets a Boolean that determines whether the Outlook-generated Web view
        /// is displayed for a folder in the Microsoft Outlook folder pane. 
        /// </summary>

        [DispId(12562)]
        bool WebViewOn { get; set; }
        
        /// <summary>
        /// Gets or sets a String that represents the uniform resource locator (URL) of the Web page
        /// displayed when the user clicks this folder in the Microsoft Outlook folder pane. 
        /// </summary>

        [DispId(12563)]
        string WebViewURL { get; set; }
        
        /// <summary>
        /// Gets or sets a Boolean value indicating whether the user can explore folders or disable navigation.
        /// </summary>

        [DispId(12564)]
        bool WebViewAllowNavigation {
            // Both accessors repeat DispId 12564 and the hidden flag. Keep them identical so get
            // and set stay one property.
            [DispId(12564)]
            [TypeLibFunc(TypeLibFuncFlags.FHidden)]
            get;
            // Must match the getter's DispId and flags. The setter counts as a separate vtable
            // slot placed right after the getter.
            [DispId(12564)]
            [TypeLibFunc(TypeLibFuncFlags.FHidden)]
            set;
        }

        /// <summary>
        /// Adds a public folder to the Favorites folder.
        /// </summary>

        [DispId(12565)]
        void AddToPFFavorites();

        #endregion

        /// <summary>
        /// Gets or sets a String representing the display name of the address book into which the Contact Item folder is copied.
        /// </summary>

        [DispId(64110)]
        string AddressBookName { get; set; }

        /// <summary>
        /// Gets or sets a Boolean value that indicates whether the contact folder contents are made
        /// available in the Global Address List.
        /// </summary>

        [DispId(64111)]
        bool ShowAsOutlookAB { get; set; }

        /// <summary>
        /// Gets a String representing the fully-qualified path to the folder.
        /// Read-only.
        /// </summary>

        [DispId(64120)]
        string FolderPath{ get; }

        /// <summary>
        /// Adds a folder to the Outlook Favorites group. 
        /// </summary>

        [DispId(64097)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden)]
        void AddToFavorites([In, Optional, MarshalAs(UnmanagedType.Struct)] object fNoUI, [In, Optional, MarshalAs(UnmanagedType.Struct)] object name);

        /// <summary>
        /// Gets or sets a Boolean value that indicates whether a cached Exchange mode in-app folder is synchronized.
        /// </summary>

        [DispId(64075)]
        bool InAppFolderSyncObject { get; set; }

        
        /// <summary>
        /// Get the View that is being used to view the current folder.
        /// </summary>

        [DispId(8704)]
        IView CurrentView { get; }

        /// <summary>
        /// Gets or sets a Boolean value that indicates whether only the views 
        /// created for this folder are displayed.
        /// </summary>

        [DispId(64070)]
        bool CustomViewsOnly { get; set; }

        /// <summary>
        /// Gets the Views collection that is available for the current folder.
        /// </summary>

        [DispId(12553)]
        IViews Views { get; }

        /// <summary>
        /// Gets the underlying MAPI object of the folder.
        /// </summary>

        [DispId(61696)]
        object MAPIOBJECT{
            // Marshaled as IUnknown rather than IDispatch, so callers receive a plain COM object
            // with no late-bound dispatch. Reaching a MAPI interface means a cast that triggers
            // QueryInterface. The hidden flag only affects how type-library browsers list the
            // member, not how it is called.
            [TypeLibFunc(TypeLibFuncFlags.FHidden)]
            [DispId(61696)]
            [return: MarshalAs(UnmanagedType.IUnknown)]
            get;
        }

        /// <summary>
        /// Returns a string that indicates the folder's fully qualified 
        /// Uniform Resource Locator (URL) name.
        /// Read-only.
        /// </summary>

        [DispId(64145)]
        string FullFolderPath{
            // Hidden accessor for the read-only path. It has no setter, so it occupies one slot
            // only.
            [DispId(64145)]
            [TypeLibFunc(TypeLibFuncFlags.FHidden)]
            get;
        }

        /// <summary>
        /// Gets a Boolean value that indicates whether the folder has an associated SharePoint team site.
        /// </summary>

        [DispId(64182)]
        bool IsSharePointFolder{ get; }

        /// <summary>
        /// Gets or sets an Outlook item count that appears next to the Microsoft Outlook folder. 
        /// </summary>

        [DispId(64194)]
        OlShowItemCount ShowItemCount{ get; set; }

        /// <summary>
        /// Gets a Store object that represents the folder's store. Read-only Store.
        /// </summary>

        [DispId(64217)]
        IStore Store{ get; }

        /// <summary>
        /// Gets a storage item object identified by the given identifier. 
        /// </summary>

        [DispId(64264)]
        object GetStorage([In]System.String storageIdentifier, [In]OlStorageIdentifierType storageIdentifierType);

        /// <summary>
        /// Returns a Table object.
        /// </summary>
        
        [DispId(64285)]
        object GetTable([In, Optional, MarshalAs(UnmanagedType.Struct)] object filter, [In, Optional, MarshalAs(UnmanagedType.Struct)] object tableContents);

        /// <summary>
        /// Gets a PropertyAccessor object.
        /// </summary>

        [DispId(64253)]
        IPropertyAccessor PropertyAccessor{ get; }

        /// <summary>
        /// Gets a CalendarExporter object that you can use to export calendar information based on specified Outlook folders or date range.
        /// </summary>

        [DispId(64418)]
        object GetCalendarExporter();


        /// <summary>
        /// Gets the UserDefinedProperties collection for the specified Folder.
        /// </summary>

        [DispId(63510)]
        object UserDefinedProperties { get; }
    }
}
