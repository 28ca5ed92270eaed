namespace SolvaTra.Outlook.Common.Interop {
    
    
    /// <summary>
    ///  Represents a public folder post in-memory item.
    /// </summary>
    [System.Runtime.InteropServices.ComImportAttribute()]
    [System.Runtime.InteropServices.GuidAttribute("00063024-0000-0000-C000-000000000046")]
    [System.Runtime.InteropServices.TypeLibTypeAttribute(System.Runtime.InteropServices.TypeLibTypeFlags.FDual | System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
    public interface IPostItemInterface {
        
        /// <summary>
        ///  Returns the Application object in which the specified object is available. Read-only.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61440)]
        SolvaTra.Outlook.Common.Interop.IApplication Application {
            // This is a dual interface, so every member below must stay in type library vtable
            // order. The position of a member matters for early binding just as the DispId does
            // for late binding, and inserting a member anywhere shifts every later slot.
            [System.Runtime.InteropServices.DispIdAttribute(61440)]
            get;
        }
        
        /// <summary>
        ///  Returns the object's class.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61450)]
        SolvaTra.Outlook.Common.Interop.OlObjectClass Class {
            // The class value identifies the object as a post item at run time, before a cast from
            // a generic item.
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
            // Parent is an IDispatch reference typed as object. For an item it is usually the
            // containing folder, but callers must cast it.
            [System.Runtime.InteropServices.DispIdAttribute(61441)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
            get;
        }
        
        /// <summary>
        ///  Returns the actions defined on the item.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(63511)]
        object Actions {
            // Actions is typed as a plain object, so its members are reached through late binding
            // or a cast.
            [System.Runtime.InteropServices.DispIdAttribute(63511)]
            get;
        }
        
        /// <summary>
        ///  Returns the collection of Attachment objects for the specified object
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(63509)]
        SolvaTra.Outlook.Common.Interop.IAttachments Attachments {
            // Each access to Attachments returns a COM collection wrapper that the caller should
            // release.
            [System.Runtime.InteropServices.DispIdAttribute(63509)]
            get;
        }
        
        /// <summary>
        ///  Specifies the billing information associated with the item. Read/write BSTR.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(34101)]
        string BillingInformation {
            // The string accessors below carry no MarshalAs attribute. In a COM interface the
            // default marshalling for a string is BSTR, so they behave like the explicitly marked
            // ones.
            [System.Runtime.InteropServices.DispIdAttribute(34101)]
            get;
            // The setter shares DispId 34101 with the getter.
            [System.Runtime.InteropServices.DispIdAttribute(34101)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        ///  Returns or sets a string representing the message body text.  Read/write.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(37120)]
        string Body {
            // Body holds the plain-text body. How it relates to HTMLBody depends on BodyFormat.
            [System.Runtime.InteropServices.DispIdAttribute(37120)]
            get;
            // Assigning Body can change the body format the item stores.
            [System.Runtime.InteropServices.DispIdAttribute(37120)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        ///  Returns or sets the categories associated with an item. Read/write.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(36865)]
        string Categories {
            // Categories is one string that can hold several category names.
            [System.Runtime.InteropServices.DispIdAttribute(36865)]
            get;
            // The setter shares DispId 36865 with the getter.
            [System.Runtime.InteropServices.DispIdAttribute(36865)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        ///  Specifies the associated companies of the specified object.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(34107)]
        string Companies {
            // The setter below shares DispId 34107 with this getter.
            [System.Runtime.InteropServices.DispIdAttribute(34107)]
            get;
            // The setter shares DispId 34107 with the getter.
            [System.Runtime.InteropServices.DispIdAttribute(34107)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        ///  Returns the conversation index for the conversation.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(113)]
        string ConversationIndex {
            // The conversation index is read-only here. ClearConversationIndex is the only member
            // shown that changes it.
            [System.Runtime.InteropServices.DispIdAttribute(113)]
            get;
        }
        
        /// <summary>
        ///  Returns the conversation topic for the conversation thread.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(112)]
        string ConversationTopic {
            // The topic is read-only and is shared by the items of one conversation thread.
            [System.Runtime.InteropServices.DispIdAttribute(112)]
            get;
        }
        
        /// <summary>
        ///  Returns the creation time for the specified item. Read-only Date.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(12295)]
        System.DateTime CreationTime {
            // The COM DATE value is marshalled to a DateTime, and no time zone conversion is done
            // here.
            [System.Runtime.InteropServices.DispIdAttribute(12295)]
            get;
        }
        
        /// <summary>
        ///  Returns the item identifier for the specified item. This is a MAPI Long entry identifier for data store items. Read-only String.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61470)]
        string EntryID {
            // EntryID identifies a stored item. For an item that has not been saved it may be
            // empty, so Save first when a stable identifier is needed.
            [System.Runtime.InteropServices.DispIdAttribute(61470)]
            get;
        }
        
        /// <summary>
        ///  Returns the object's form description. Read-only Object.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61589)]
        object FormDescription {
            // FormDescription is typed as object and needs a cast or late binding.
            [System.Runtime.InteropServices.DispIdAttribute(61589)]
            get;
        }
        
        /// <summary>
        ///  Returns the Inspector object for the specified item. Read-only.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61502)]
        SolvaTra.Outlook.Common.Interop.IInspector GetInspector {
            // Although this is a property, reading it can create an inspector for the item rather
            // than only returning an existing one.
            [System.Runtime.InteropServices.DispIdAttribute(61502)]
            get;
        }
        
        /// <summary>
        ///  Returns or sets the level of importance attached to a message. Read/write OlImportance Integer.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(23)]
        SolvaTra.Outlook.Common.Interop.OlImportance Importance {
            // Importance is an enum value that the type library defines as a 32-bit integer.
            [System.Runtime.InteropServices.DispIdAttribute(23)]
            get;
            // The setter shares DispId 23 with the getter.
            [System.Runtime.InteropServices.DispIdAttribute(23)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        ///  Returns the date and time that the item was last modified. Read-only Date.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(12296)]
        System.DateTime LastModificationTime {
            // LastModificationTime is a COM DATE marshalled to a DateTime without time zone
            // conversion.
            [System.Runtime.InteropServices.DispIdAttribute(12296)]
            get;
        }
        
        /// <summary>
        ///  Returns the underlying MAPI object of this item.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61696)]
        object MAPIOBJECT {
            // This getter is hidden in the type library and returns a raw IUnknown. The MAPI
            // object behind it is reference counted like any COM object and should be released
            // after use.
            [System.Runtime.InteropServices.TypeLibFuncAttribute(System.Runtime.InteropServices.TypeLibFuncFlags.FHidden)]
            [System.Runtime.InteropServices.DispIdAttribute(61696)]
            [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IUnknown)]
            get;
        }
        
        /// <summary>
        ///  Used separating Outlook items into different categories. Read/write String.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(26)]
        string MessageClass {
            // MessageClass selects how the item is treated and which form displays it. A wrong
            // value can change how the item opens.
            [System.Runtime.InteropServices.DispIdAttribute(26)]
            get;
            // The setter shares DispId 26 with the getter.
            [System.Runtime.InteropServices.DispIdAttribute(26)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        ///  Specifies the mileage associated with the item.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(34100)]
        string Mileage {
            // Mileage is a free-form string, not a number.
            [System.Runtime.InteropServices.DispIdAttribute(34100)]
            get;
            // The setter shares DispId 34100 with the getter.
            [System.Runtime.InteropServices.DispIdAttribute(34100)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        ///  Specifies whether a message is aged according to the AutoArchive cleanup tool. If True, the mail item is exempt from the AutoArchive cleanup.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(34062)]
        bool NoAging {
            // When NoAging is true, the item is left out of AutoArchive cleanup.
            [System.Runtime.InteropServices.DispIdAttribute(34062)]
            get;
            // The setter shares DispId 34062 with the getter.
            [System.Runtime.InteropServices.DispIdAttribute(34062)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        ///  Returns a number that represents the version of the Microsoft Outlook client application in which this item was last used. Read-only.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(34130)]
        int OutlookInternalVersion {
            // OutlookInternalVersion is a number. The dotted string form is in OutlookVersion.
            [System.Runtime.InteropServices.DispIdAttribute(34130)]
            get;
        }
        
        /// <summary>
        ///  Returns a String that is the official version number of the Microsoft Outlook client application in which this item was last used. The format of the string is "&lt;major version number&gt;.&lt;minor version number&gt;.&lt;build number&gt;". Read-only.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(34132)]
        string OutlookVersion {
            // OutlookVersion has the form major.minor.build, so parse it by those parts and do not
            // compare whole strings.
            [System.Runtime.InteropServices.DispIdAttribute(34132)]
            get;
        }
        
        /// <summary>
        ///  Returns whether an item is saved, meaning that it does not contain unsaved changes. Read-only Boolean.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61603)]
        bool Saved {
            // Saved is false while the item holds unsaved changes.
            [System.Runtime.InteropServices.DispIdAttribute(61603)]
            get;
        }
        
        /// <summary>
        ///  Indicates the sensitivity level of the item. The value of this property can be one of the OlSensitivity constants.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(54)]
        SolvaTra.Outlook.Common.Interop.OlSensitivity Sensitivity {
            // Sensitivity holds one of the OlSensitivity values.
            [System.Runtime.InteropServices.DispIdAttribute(54)]
            get;
            // The setter shares DispId 54 with the getter.
            [System.Runtime.InteropServices.DispIdAttribute(54)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        ///  Returns the size (in bytes) of the message. Read-only Integer.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(3592)]
        int Size {
            // Size is in bytes and is held in a 32-bit int.
            [System.Runtime.InteropServices.DispIdAttribute(3592)]
            get;
        }
        
        /// <summary>
        ///  Returns or sets a brief description of any selected object. Read/write.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(55)]
        string Subject {
            // Subject is the item's subject line.
            [System.Runtime.InteropServices.DispIdAttribute(55)]
            get;
            // The setter shares DispId 55 with the getter.
            [System.Runtime.InteropServices.DispIdAttribute(55)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        ///  Indicates whether the message has been read. If True, the message has been read.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61468)]
        bool UnRead {
            // The property name reads as unread, but the description says true means the item has
            // been read. Check the actual value before relying on either meaning.
            [System.Runtime.InteropServices.DispIdAttribute(61468)]
            get;
            // The setter shares DispId 61468 with the getter.
            [System.Runtime.InteropServices.DispIdAttribute(61468)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        ///  Returns the collection of custom UserProperty objects.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(63510)]
        SolvaTra.Outlook.Common.Interop.IUserProperties UserProperties {
            // UserProperties returns a collection object for the caller to release.
            [System.Runtime.InteropServices.DispIdAttribute(63510)]
            get;
        }
        
        /// <summary>
        ///  Closes the Inspector window (if the Item is displayed in one) for the given post. Arguments for the SaveMode parameter of the Close method are given in the OlInspectorClose enumeration.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61475)]
        void Close([System.Runtime.InteropServices.In()] SolvaTra.Outlook.Common.Interop.OlInspectorClose saveMode);
        
        /// <summary>
        ///  Creates a copy of the item.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61490)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
        object Copy();
        
        /// <summary>
        ///  Deletes the item. If the item is saved, the item is moved to the Deleted Items folder. When deleted via program, items are automatically moved to the Deleted Items folder.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61514)]
        void Delete();
        
        /// <summary>
        ///  Displays the public folder post.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61606)]
        void Display([System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Optional()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object modal);
        
        /// <summary>
        ///  Moves the item to another Outlook folder.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61492)]
        [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IDispatch)]
        object Move([System.Runtime.InteropServices.In()] SolvaTra.Outlook.Common.Interop.IMAPIFolder destFldr);
        
        /// <summary>
        ///  Prints the Outlook item.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61491)]
        void PrintOut();
        
        /// <summary>
        ///  Saves the item.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61512)]
        void Save();
        
        /// <summary>
        ///  Saves the item to the specified path in a file format based on the item type.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61521)]
        void SaveAs([System.Runtime.InteropServices.In()] string path, [System.Runtime.InteropServices.In()] [System.Runtime.InteropServices.Optional()] [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.Struct)] object type);
        
        /// <summary>
        ///  Specifies the time after which a post item is no longer to be shown in the public folder.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(21)]
        System.DateTime ExpiryTime {
            // ExpiryTime is a COM DATE marshalled to a DateTime.
            [System.Runtime.InteropServices.DispIdAttribute(21)]
            get;
            // After the time set here, the post is no longer shown in the public folder.
            [System.Runtime.InteropServices.DispIdAttribute(21)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        ///  Specifies the HTML body of the specified item. This member is available in Microsoft Outlook 98 and later versions of Outlook. Read/write BSTR.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(62468)]
        string HTMLBody {
            // HTMLBody holds the HTML form of the body.
            [System.Runtime.InteropServices.DispIdAttribute(62468)]
            get;
            // Assigning HTML here can change the body format.
            [System.Runtime.InteropServices.DispIdAttribute(62468)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        ///  Returns the time the item was received. Note that this property reflects the time that the item was received by the Microsoft Exchange server, not the time the item was received in your mailbox. Read-only Date.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(3590)]
        System.DateTime ReceivedTime {
            // ReceivedTime is the time the server received the item, not the time it arrived in
            // the mailbox.
            [System.Runtime.InteropServices.DispIdAttribute(3590)]
            get;
        }
        
        /// <summary>
        ///  Returns the display name of the message sender. Always returns a value, such as "System Administrator," for DSN messages. Read-only String.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(3098)]
        string SenderName {
            // SenderName always has a value for delivery status notifications, for example "System
            // Administrator".
            [System.Runtime.InteropServices.DispIdAttribute(3098)]
            get;
        }
        
        /// <summary>
        ///  Returns the time that a message was sent to the recipient. Read-only Date.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(57)]
        System.DateTime SentOn {
            // SentOn is a COM DATE marshalled to a DateTime.
            [System.Runtime.InteropServices.DispIdAttribute(57)]
            get;
        }
        
        /// <summary>
        ///  Clears the conversation index.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(63522)]
        void ClearConversationIndex();
        
        /// <summary>
        ///  Forwards the item.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(63507)]
        SolvaTra.Outlook.Common.Interop.IMailItem Forward();
        
        /// <summary>
        ///  Sends the public folder post.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(61557)]
        void Post();
        
        /// <summary>
        ///  Replies to the item.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(63504)]
        SolvaTra.Outlook.Common.Interop.IMailItem Reply();
        
        /// <summary>
        ///  Returns the links of the item.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(62469)]
        object Links {
            // Links is typed as object and needs a cast or late binding.
            [System.Runtime.InteropServices.DispIdAttribute(62469)]
            get;
        }
        
        /// <summary>
        ///  Returns an ItemProperties object that represents the collection of items that are available for this object.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64009)]
        SolvaTra.Outlook.Common.Interop.IItemProperties ItemProperties {
            // ItemProperties returns a collection object for the caller to release.
            [System.Runtime.InteropServices.DispIdAttribute(64009)]
            get;
        }
        
        /// <summary>
        ///  Controls the format of this item's body. Read/write.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64073)]
        SolvaTra.Outlook.Common.Interop.OlBodyFormat BodyFormat {
            // BodyFormat controls which body form the item stores.
            [System.Runtime.InteropServices.DispIdAttribute(64073)]
            get;
            // Changing the format can convert the existing body content.
            [System.Runtime.InteropServices.DispIdAttribute(64073)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        ///  Indicates that the whole message including attachment must be downloaded because the Microsoft Exchange server settings for this profile indicate that the user works remotely. Read-only value from the OlDownloadState enumeration.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64077)]
        SolvaTra.Outlook.Common.Interop.OlDownloadState DownloadState {
            // DownloadState tells whether the whole message, including attachments, still has to
            // be downloaded.
            [System.Runtime.InteropServices.DispIdAttribute(64077)]
            get;
        }
        
        /// <summary>
        ///  Displays the standard categories of Microsoft Outlook.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64011)]
        void ShowCategoriesDialog();
        
        /// <summary>
        ///  Specifies the character set of the body of the specific item.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(16350)]
        int InternetCodepage {
            // The code page is an int identifier for the body's character set.
            [System.Runtime.InteropServices.DispIdAttribute(16350)]
            get;
            // The setter shares DispId 16350 with the getter.
            [System.Runtime.InteropServices.DispIdAttribute(16350)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        ///  Specifies whether a message is a regular message or a summary message.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(34161)]
        int MarkForDownload {
            // MarkForDownload is an int that distinguishes a regular message from a summary
            // message.
            [System.Runtime.InteropServices.DispIdAttribute(34161)]
            get;
            // The setter shares DispId 34161 with the getter.
            [System.Runtime.InteropServices.DispIdAttribute(34161)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        ///  Attempts to assign the item the same security (ACL) that the Storage folder has. The return value is true if the ACLs were set successfully. To set the ACL on an item to be the same as that of its parent folder, the user must have either Modify Owner or Modify Permissions rights on the item.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64163)]
        [System.Runtime.InteropServices.TypeLibFuncAttribute(System.Runtime.InteropServices.TypeLibFuncFlags.FHidden)]
        bool SetACLs();
        
        /// <summary>
        ///  Specifies that a conflict exists in the specified item. Returns true if a conflict exists.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64164)]
        bool IsConflict {
            // IsConflict is read-only and reports whether a conflict exists.
            [System.Runtime.InteropServices.DispIdAttribute(64164)]
            get;
        }
        
        /// <summary>
        ///  Specifies that a conflict in the item was resolved automatically. If the return value is true, the item is the winner in any conflict resolution.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64186)]
        bool AutoResolvedWinner {
            // AutoResolvedWinner is true when this item won an automatic conflict resolution.
            [System.Runtime.InteropServices.DispIdAttribute(64186)]
            get;
        }
        
        /// <summary>
        ///  Returns the collection of conflicts associated with the item. Read-only.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64187)]
        object Conflicts {
            // Conflicts is typed as object and needs a cast or late binding.
            [System.Runtime.InteropServices.DispIdAttribute(64187)]
            get;
        }
        
        /// <summary>
        ///  Returns the email address of the sender of the item. Read-only String.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(3103)]
        string SenderEmailAddress {
            // The format of the address depends on SenderEmailType, which is SMTP or EX.
            [System.Runtime.InteropServices.DispIdAttribute(3103)]
            get;
        }
        
        /// <summary>
        ///  Returns the type of address used for the sender of the item. Can be either SMTP or EX. Read-only String.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(3102)]
        string SenderEmailType {
            // SenderEmailType is either SMTP or EX.
            [System.Runtime.InteropServices.DispIdAttribute(3102)]
            get;
        }
        
        /// <summary>
        ///  Returns the Propertyaccessor object. Read-only.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64253)]
        SolvaTra.Outlook.Common.Interop.IPropertyAccessor PropertyAccessor {
            // The property accessor works on schema names, giving access to properties that the
            // typed members do not expose.
            [System.Runtime.InteropServices.DispIdAttribute(64253)]
            get;
        }
        
        /// <summary>
        ///  Specifies the task subject to the item.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64543)]
        string TaskSubject {
            // The setter below shares DispId 64543 with this getter.
            [System.Runtime.InteropServices.DispIdAttribute(64543)]
            get;
            // The setter shares DispId 64543 with the getter.
            [System.Runtime.InteropServices.DispIdAttribute(64543)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        ///  Specifies the task due date that has been assigned to the specified item.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(33029)]
        System.DateTime TaskDueDate {
            // TaskDueDate is a COM DATE marshalled to a DateTime.
            [System.Runtime.InteropServices.DispIdAttribute(33029)]
            get;
            // The setter shares DispId 33029 with the getter.
            [System.Runtime.InteropServices.DispIdAttribute(33029)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        ///  Specifies the task start date of the especified item.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(33028)]
        System.DateTime TaskStartDate {
            // TaskStartDate is a COM DATE marshalled to a DateTime.
            [System.Runtime.InteropServices.DispIdAttribute(33028)]
            get;
            // The setter shares DispId 33028 with the getter.
            [System.Runtime.InteropServices.DispIdAttribute(33028)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        ///  Specifies the completed date of the task associated with the specified item. A valid date must be provided if the task is complete (that is, if the TaskComplete property is set to true). If a date isn't set, the client sets the date to the current system date.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(33039)]
        System.DateTime TaskCompletedDate {
            // A completed task must have a valid date here. If none is set, the client uses the
            // current system date.
            [System.Runtime.InteropServices.DispIdAttribute(33039)]
            get;
            // The setter shares DispId 33039 with the getter.
            [System.Runtime.InteropServices.DispIdAttribute(33039)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        ///  Specifies a date value that helps to sort order tasks with flags in Outlook. Setting this property is important for developers when a user updates the flag on a mail item and when the user sorts the flags on a mail item. This property provides a means for the user to retain the original received date, allowing the user to sort flags to the bottom of the flag list.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(34208)]
        System.DateTime ToDoTaskOrdinal {
            [System.Runtime.InteropServices.DispIdAttribute(34208)]
            get;
            // The setter shares DispId 34208 with the getter.
            [System.Runtime.InteropServices.DispIdAttribute(34208)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        ///  Specifies that the reminder properties for the specified item have been overridden by the user settings, and the reminders should use the property values instead of the user settings.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(34076)]
        bool ReminderOverrideDefault {
            // When ReminderOverrideDefault is true, the reminder uses the item's own values
            // instead of the user's settings.
            [System.Runtime.InteropServices.DispIdAttribute(34076)]
            get;
            // The setter shares DispId 34076 with the getter.
            [System.Runtime.InteropServices.DispIdAttribute(34076)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        ///  Specifies that the reminder plays a sound when it activates.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(34078)]
        bool ReminderPlaySound {
            // ReminderPlaySound decides whether the reminder plays a sound when it fires.
            [System.Runtime.InteropServices.DispIdAttribute(34078)]
            get;
            // The setter shares DispId 34078 with the getter.
            [System.Runtime.InteropServices.DispIdAttribute(34078)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        ///  Specifies that a reminder is set on the specified item.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(34051)]
        bool ReminderSet {
            // ReminderSet decides whether a reminder is active on the item.
            [System.Runtime.InteropServices.DispIdAttribute(34051)]
            get;
            // The setter shares DispId 34051 with the getter.
            [System.Runtime.InteropServices.DispIdAttribute(34051)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        ///  Specifies the sound file of the reminder.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(34079)]
        string ReminderSoundFile {
            // ReminderSoundFile is a file path held as a string.
            [System.Runtime.InteropServices.DispIdAttribute(34079)]
            get;
            // The setter shares DispId 34079 with the getter.
            [System.Runtime.InteropServices.DispIdAttribute(34079)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        ///  Specifies the time that was set on a reminder for an Outlook item.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(34050)]
        System.DateTime ReminderTime {
            // ReminderTime is a COM DATE marshalled to a DateTime.
            [System.Runtime.InteropServices.DispIdAttribute(34050)]
            get;
            // The setter shares DispId 34050 with the getter.
            [System.Runtime.InteropServices.DispIdAttribute(34050)]
            [param: System.Runtime.InteropServices.In()]
            set;
        }
        
        /// <summary>
        ///  Marks the item as a task and assigns it the given interval.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64510)]
        void MarkAsTask([System.Runtime.InteropServices.In()] SolvaTra.Outlook.Common.Interop.OlMarkInterval markInterval);
        
        /// <summary>
        ///  Clears task flag or clears the due date and the status of the task on the flag.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64521)]
        void ClearTaskFlag();
        
        /// <summary>
        ///  Specifies that there is a task associated with the specified item.
        /// </summary>
        [System.Runtime.InteropServices.DispIdAttribute(64522)]
        bool IsMarkedAsTask {
            // IsMarkedAsTask is read-only. MarkAsTask and ClearTaskFlag are the members shown that
            // change it.
            [System.Runtime.InteropServices.DispIdAttribute(64522)]
            get;
        }
    }
}
