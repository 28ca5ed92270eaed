/*
 * Static helpers that wrap the Outlook object model and MAPI for the add-in: they fetch explorers,
 * inspectors, folders, views, selections and items, read item properties, run ribbon and
 * command-bar commands, and connect or disconnect the add-in from a running Outlook. Most getters
 * hand back a ComReleaser that the caller must dispose. Callers test HasComObject rather than
 * null, because a failed or absent lookup still returns an empty wrapper. Many readers first try
 * typed interfaces such as IMailItem and IAppointmentItem, then fall back to late-bound property
 * access by name. Several branch on the host version through SolvaTraContext, taking a raw MAPI
 * route on 2003 and the PropertyAccessor route otherwise. Exceptions are mostly caught and logged,
 * so callers see null, false, a default value or an empty wrapper instead.
 */
namespace SolvaTra.Outlook.Common
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Threading;
    using Office;
    using Office.Common.Interop;
    using SolvaTra.Common;
    using SolvaTra.Common.Context.Events;
    using SolvaTra.Common.Logging;
    using SolvaTra.Common.Objects;
    using SolvaTra.Common.Utilities;
    using SolvaTra.Common.Win32;
    using SolvaTra.Outlook.Common.Events;
    using SolvaTra.Outlook.Common.Interop;
    using SolvaTra.Outlook.Common.Mapi;
    using SolvatraRedLib;

    public static class OutlookHelper
    {
        /// <summary>
        /// One logger for the whole class, keyed to the declaring type found by reflection, shared
        /// by every helper and by the private Log method.
        /// </summary>
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Backing field for the AddressDataExtractor property; stays null until the property is
        /// first read, then holds the one instance that every later read returns.
        /// </summary>
        private static AddressDataExtractor addressDataExtractor;

        public static AddressDataExtractor AddressDataExtractor
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // The null-coalescing assignment creates the extractor on the first read and
                // returns the stored instance on every read after that.
                return addressDataExtractor ?? (addressDataExtractor = new AddressDataExtractor());
            }
        }

        /// <summary>
        /// Checks if SolvaTra addin is disabled from Registry
        /// </summary>
        /// <returns><c>true</c> if addin is disabled, <c>false</c> otherwise</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsAddinDisabled()
        {
            // The current-user hive is read first, with null as the fallback when the value is
            // missing.
            var disableAddinStr = RegistryUtils.TryGetValue<string>(RegHkey.HKEY_CURRENT_USER, "Software\\Minevio\\Minevio For Outlook", "AddinDisabled", null);
            // The machine hive is consulted only when the user value is null or empty. A user
            // value of "false" therefore stops the lookup, and a machine-wide "true" is then
            // ignored.
            if (CommonExtensions.IsNullOrEmpty(disableAddinStr))
            {
                disableAddinStr = RegistryUtils.TryGetValue<string>(RegHkey.HKEY_LOCAL_MACHINE, "Software\\Minevio\\Minevio For Outlook", "AddinDisabled", null);
            }

            // Only the text "true", in any letter case, disables the add-in. Examples: "TRUE"
            // gives true; "1", "yes" or no value at all give false.
            return string.Equals(disableAddinStr, "true", StringComparison.OrdinalIgnoreCase);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ClearSelectedItemAndContacts(object sender, IntPtr explorerId)
        {
            // Both events below are raised with this one freshly generated request id.
            var requestId = Guid.NewGuid();

            // The explorer context is looked up by the handle the caller passes in. Its handle and
            // reading-pane state are copied into the events.
            var explorerContext = OutlookContext.Context.GetExplorerContext(explorerId);

            // This event carries no item. Handlers of the item-selected and contact-selected
            // events receive their cleared state in this order: item first, then contacts.
            OutlookContext.Context.Invoke(sender, new ItemSelectedEventArgs(explorerContext.ExplorerHandle, requestId, explorerContext.ReadingPaneVisible));
            OutlookContext.Context.Invoke(sender, new ContactSelectedEventArgs(explorerContext.ExplorerHandle, requestId));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetOutlookProfileName()
        {
            // Stays null unless a lookup succeeds; null is also what the caller gets after an
            // exception.
            string userName = null;
            try
            {
                // Hosts other than 2003 read CurrentProfileName late-bound from the MAPI
                // namespace. The 2003 branch asks the MAPI session first.
                if (!SolvaTra.Common.Context.SolvaTraContext.Is2003())
                {
                    // The namespace wrapper is disposed when the using block ends, after the name
                    // has been copied out as a string.
                    using (var outlookNameSpace = OutlookContext.Context.HostApplication.GetNamespace("MAPI").Create())
                    {
                        if (outlookNameSpace.HasComObject)
                        {
                            userName = outlookNameSpace.ComObject.GetPropertyValue<string>("CurrentProfileName");
                        }
                    }
                }
                else
                {
                    // On 2003 the MAPI session's profile name is tried first. The host session's
                    // late-bound CurrentProfileName is used only when that gives null.
                    userName = MapiHelper.MapiSession.ProfileName;
                    if (userName == null)
                    {
                        userName = OutlookContext.Context.HostApplication.Session.FailSafeGetPropertyValue("CurrentProfileName") as string;
                    }
                }

                // A null name after either branch is logged as an error but not thrown. The caller
                // receives null.
                if (userName == null)
                {
                    Logger.Error("Failed to get outlook profile name");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception in getting outlook profile name", ex);
            }

            return userName;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ComReleaser<IExplorer> GetActiveExplorer()
        {
            // ActiveExplorer can give null when no explorer window is open. Create wraps it either
            // way, so callers check HasComObject.
            IExplorer explorer = OutlookContext.Context.HostApplication.ActiveExplorer();
            return explorer.Create();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ComReleaser<IInspector> GetActiveInspector()
        {
            // Same pattern as GetActiveExplorer: a missing inspector yields an empty wrapper
            // rather than null.
            IInspector inspector = OutlookContext.Context.HostApplication.ActiveInspector();
            return inspector.Create();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ComReleaser<IMAPIFolder> GetFolderByEntryId(string entryId)
        {
            // An empty or null id is rejected before any COM call is made.
            ArgChecker.AssertArgNotNullOrEmpty(entryId, "entryId");

            // The session object is released when the using block ends. The folder is wrapped
            // separately and returned, so the caller owns and must dispose it.
            using (var session = OutlookContext.Context.HostApplication.Session.Create())
            {
                IMAPIFolder folder = session.ComObject.GetFolderFromID(entryId, Type.Missing);
                return ComReleaser.Create<IMAPIFolder>(folder);
            }

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ComReleaser<object> GetOutlookItemByEntryId(string entryId)
        {
            ArgChecker.AssertArgNotNullOrEmpty(entryId, "entryId");

            // Unlike the generic overload, the item is returned whatever its type. The caller
            // inspects and releases it.
            object outlookItem = OutlookContext.Context.HostApplication.Session.GetItemFromID(entryId, Type.Missing);
            return new ComReleaser<object>(outlookItem);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ComReleaser<T> GetOutlookItemByEntryId<T>(string entryId) where T : class
        {
            ArgChecker.AssertArgNotNullOrEmpty(entryId, "entryId");

            // GetItemFromID returns the item as a plain object; it is then cast to the requested
            // interface.
            object outlookItem = OutlookContext.Context.HostApplication.Session.GetItemFromID(entryId, Type.Missing);

            // A soft cast: an item of another type, such as a contact when IMailItem was asked
            // for, gives null here.
            T outlookItemComObject = outlookItem as T;
            // An item that exists but has the wrong type is released at once. The caller then gets
            // an empty wrapper and never holds the stray reference.
            if (outlookItemComObject == null && outlookItem != null)
            {
                ComReleaser.Release(outlookItem);
            }

            return new ComReleaser<T>(outlookItemComObject);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ComReleaser<object> GetCurrentExplorerItem(IExplorer explorer = null)
        {
            // Stays null when nothing or more than one item is selected, or when an exception
            // occurs.
            object item = null;

            try
            {
                // The selection wrapper is released when the block ends. The chosen item is a
                // separate COM reference that lives on in the returned wrapper.
                using (ComReleaser<ISelection> selection = GetCurrentSelection(explorer))
                {
                    if (selection.HasComObject)
                    {
                        // Only a single selection yields an item; Selection is indexed from 1.
                        // Example: Count 3 gives null, and Count 1 gives the item at index 1.
                        item = (selection.ComObject.Count == 1) ? selection.ComObject[1] : null;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception", ex);
            }

            return new ComReleaser<object>(item);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ComReleaser<object> GetCurrentExplorerItem(IExplorer explorer, out OlSelectionLocation location)
        {
            object item = null;
            // Defaults to the list view so the out parameter is always set, even when the
            // selection cannot be read or the host is older than 2010.
            location = OlSelectionLocation.olViewList;

            try
            {
                using (ComReleaser<ISelection> selection = GetCurrentSelection(explorer))
                {
                    if (selection.HasComObject)
                    {
                        // Location is read only on 2010 or later; older hosts keep the olViewList
                        // default.
                        if (SolvaTra.Common.Context.SolvaTraContext.Is2010OrAbove())
                        {
                            location = selection.ComObject.Location;
                        }

                        // Same single-selection rule as the other overload: anything but exactly
                        // one selected item returns null.
                        item = (selection.ComObject.Count == 1) ? selection.ComObject[1] : null;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception", ex);
            }

            return new ComReleaser<object>(item);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ComReleaser<object> GetCurrentInspectorItem()
        {
            // Null when no inspector is open or reading the current item fails.
            object item = null;

            try
            {
                // The inspector is released after its CurrentItem has been taken. The item itself
                // is returned in its own wrapper.
                using (ComReleaser<IInspector> inspector = GetActiveInspector())
                {
                    if (inspector.HasComObject)
                    {
                        item = inspector.ComObject.CurrentItem;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception", ex);
            }

            return new ComReleaser<object>(item);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ComReleaser<object> GetCurrentInlineResponseItem()
        {
            // Null when there is no active explorer, no inline response, or an error occurs.
            object item = null;

            try
            {
                using (ComReleaser<IExplorer> outlookExplorer = GetActiveExplorer())
                {
                    if (outlookExplorer.HasComObject)
                    {
                        // взять текущий инлайн респонз
                        item = outlookExplorer.ComObject.FailSafeGetPropertyValue("ActiveInlineResponse");
                    }
                }

            }
            catch (Exception ex)
            {
                Logger.Error("Exception", ex);
            }

            return new ComReleaser<object>(item);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetCurrentExplorerItemEntryId(IExplorer explorer = null)
        {
            // The item wrapper is disposed as soon as the id string has been read. The method
            // returns null when nothing, or more than one item, is selected.
            using (ComReleaser<object> item = GetCurrentExplorerItem(explorer))
            {
                return GetOutlookItemEntryId(item.ComObject);
            }
        }

        /// <summary>
        /// Gets the current outlook folder
        /// </summary>
        /// <param name="explorerObj">optional; explorer object to get current folder from. Otherwise, current active explorer is used.
        /// </param>
        /// <returns>Current IMAPIFolder</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ComReleaser<IMAPIFolder> GetCurrentFolder(IExplorer explorerObj = null)
        {
            // Remains null if no explorer is available or reading CurrentFolder throws.
            IMAPIFolder oFolder = null;

            try
            {
                // A caller-supplied explorer is only read from and never released here. The caller
                // keeps ownership of it.
                if (explorerObj != null)
                {
                    oFolder = explorerObj.CurrentFolder;
                }
                else
                {
                    IExplorer currentExplorer = OutlookContext.Context.HostApplication.ActiveExplorer();

                    // When no explorer window is open, ActiveExplorer gives null and the folder
                    // stays null.
                    if (currentExplorer != null)
                    {
                        // The active explorer obtained here is released once its folder has been
                        // read. The folder is returned in its own wrapper.
                        using (currentExplorer.Create())
                        {
                            oFolder = currentExplorer.CurrentFolder;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The log tag names GetCurrentItem although the failure occurred while reading the
                // current folder.
                Logger.Error("[GetCurrentItem] Exception: ", ex);
            }

            return new ComReleaser<IMAPIFolder>(oFolder);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ComReleaser<IView> GetCurrentView(IExplorer explorer)
        {
            IView view = null;
            try
            {
                if (explorer != null)
                {
                    // CurrentView comes back as a plain object and is cast afterwards.
                    object o = explorer.CurrentView;
                    view = o as IView;
                    // A view that does not implement IView is released at once, so only a usable
                    // view reaches the caller.
                    if (view == null)
                    {
                        ComReleaser.Release(o);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception: ", ex);
            }

            return new ComReleaser<IView>(view);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ComReleaser<IView> GetCurrentView(IMAPIFolder folder)
        {
            IView view = null;
            try
            {
                if (folder != null)
                {
                    // The folder's own current view is returned. A null folder or a failed read
                    // gives an empty wrapper.
                    view = ((IMAPIFolder)folder).CurrentView;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception: ", ex);
            }

            return new ComReleaser<IView>(view);
        }

        /// <summary>
        /// Gets the current selection of the current explorer
        /// </summary>
        /// <param name="explorerObj">optional; explorer object to get selection from. Otherwise, current active explorer is used.
        /// </param>
        /// <returns>Current ISelection</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ComReleaser<ISelection> GetCurrentSelection(IExplorer explorerObj = null)
        {
            // Null when no explorer exists or Selection cannot be read.
            ISelection selection = null;

            try
            {
                // The caller's explorer is used as-is and not released. Otherwise the active
                // explorer is fetched, wrapped and released after reading its selection.
                if (explorerObj != null)
                {
                    selection = explorerObj.Selection;
                }
                else
                {
                    // ActiveExplorer may return null. Create still gives a wrapper, and
                    // HasComObject guards the Selection read.
                    using (ComReleaser<IExplorer> currentExplorer = OutlookContext.Context.HostApplication.ActiveExplorer().Create())
                    {
                        if (currentExplorer.HasComObject)
                        {
                            selection = currentExplorer.ComObject.Selection;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("[GetCurrentItem] Exception: ", ex);
            }

            return new ComReleaser<ISelection>(selection);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void AddFolderToFavorites(IMAPIFolder folder)
        {
            try
            {
                // Works only on the active explorer; the folder is added to the mail module's
                // default navigation group.
                IExplorer explorer = OutlookContext.Context.HostApplication.ActiveExplorer();
                // The explorer is released when this using block ends, after all the navigation
                // objects below have been released in their finally blocks.
                using (explorer.Create())
                {
                    // NavigationPane and everything below it are read late-bound by name. Each
                    // object obtained is released in the finally that matches its try, in reverse
                    // order of acquisition.
                    object navigationPane = explorer.GetPropertyValue("NavigationPane");
                    if (navigationPane != null)
                    {
                        try
                        {
                            object currentModule = navigationPane.GetPropertyValue("CurrentModule");
                            if (currentModule != null)
                            {
                                try
                                {
                                    // The module type is read late-bound and unboxed as an int.
                                    // The add runs only when that value is 0 and a folder was
                                    // supplied.
                                    object navigationModuleType = currentModule.GetPropertyValue("NavigationModuleType");
                                    // check if current Navigation Module type is "Mail" 0, then just add the folder
                                    if (navigationModuleType != null && (int)navigationModuleType == 0 && folder != null)
                                    {
                                        try
                                        {
                                            object modules = navigationPane.GetPropertyValue("Modules");
                                            if (modules != null)
                                            {
                                                try
                                                {
                                                    // Requests navigation module 0 from the Modules
                                                    // collection, the same value tested against the
                                                    // current module type above.
                                                    object navModule = modules.InvokeMethod("GetNavigationModule", 0);
                                                    if (navModule != null)
                                                    {
                                                        try
                                                        {
                                                            object navigationGroups = navModule.GetPropertyValue("NavigationGroups");
                                                            if (navigationGroups != null)
                                                            {
                                                                try
                                                                {
                                                                    // GetDefaultNavigationGroup is called with argument
                                                                    // 4; the group it returns is where the folder is
                                                                    // added.
                                                                    object defNavigationGroup = navigationGroups.InvokeMethod("GetDefaultNavigationGroup", 4);
                                                                    if (defNavigationGroup != null)
                                                                    {
                                                                        try
                                                                        {
                                                                            object navigationFolders = defNavigationGroup.GetPropertyValue("NavigationFolders");
                                                                            if (navigationFolders != null)
                                                                            {
                                                                                try
                                                                                {
                                                                                    // Adds the folder to the group's NavigationFolders.
                                                                                    // Any failure here still runs the release chain, and
                                                                                    // then the outer catch logs it.
                                                                                    navigationFolders.InvokeMethod("Add", folder);
                                                                                }
                                                                                finally
                                                                                {
                                                                                    ComReleaser.Release(navigationFolders);
                                                                                }
                                                                            }
                                                                        }
                                                                        finally
                                                                        {
                                                                            ComReleaser.Release(defNavigationGroup);
                                                                        }
                                                                    }
                                                                }
                                                                finally
                                                                {
                                                                    ComReleaser.Release(navigationGroups);
                                                                }
                                                            }
                                                        }
                                                        finally
                                                        {
                                                            ComReleaser.Release(navModule);
                                                        }
                                                    }
                                                }
                                                finally
                                                {
                                                    ComReleaser.Release(modules);
                                                }
                                            }
                                        }
                                        finally
                                        {
                                            // When the mail-module branch is entered, the folder
                                            // passed in is released here as well, so the caller
                                            // must not use it after this call.
                                            ComReleaser.Release(folder);
                                        }
                                    }
                                }
                                finally
                                {
                                    ComReleaser.Release(currentModule);
                                }
                            }
                        }
                        finally
                        {
                            ComReleaser.Release(navigationPane);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors anywhere in the chain are logged and swallowed. The caller cannot tell
                // whether the folder was added.
                Logger.Error("Error", ex);
            }
        }

        /// <summary>
        /// gets the Outlook item Entry ID
        /// </summary>
        /// <param name="item">outlook item (IMailItem, IContactItem, ISharingItem or IAppointmentItem)</param>
        /// <returns>outlook item entry ID or null if not found</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetOutlookItemEntryId(object item)
        {
            // Null is returned for a null item, for sharing items, when no EntryID can be read,
            // and after any exception.
            string entryId = null;

            try
            {
                if (item != null)
                {
                    // Mail and appointment items are read through their typed EntryID properties.
                    // Other item types fall through to a late-bound read.
                    IMailItem mailItem = item as IMailItem;
                    if (mailItem != null)
                    {
                        entryId = mailItem.EntryID;
                    }
                    else
                    {
                        IAppointmentItem appointmentItem = item as IAppointmentItem;
                        if (appointmentItem != null)
                        {
                            entryId = appointmentItem.EntryID;
                        }
                        else
                        {
                            if (item is ISharingItem)
                            {
                                // no entryId: sharing response invitations are not stored in the MAPI database
                                // therefore, they don't have an EntryId
                            }
                            else
                            {
                                // Late-bound fallback for item types without a typed branch, such
                                // as contacts or meeting items. A non-null value is converted with
                                // ToString.
                                object value = item.GetPropertyValue("EntryID");
                                if (value != null)
                                {
                                    entryId = value.ToString();
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error", ex);
            }

            return entryId;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static OlDownloadState GetOutlookItemDownloadState(object item)
        {
            // Full item is the default; it is returned for null items, sharing items, unreadable
            // values and errors.
            OlDownloadState downloadState = OlDownloadState.olFullItem;
            try
            {
                if (item != null)
                {
                    IMailItem mailItem = item as IMailItem;
                    if (mailItem != null)
                    {
                        // Mail and appointment items expose DownloadState as an enum directly.
                        // Only other item types go through the numeric late-bound path below.
                        downloadState = mailItem.DownloadState;
                    }
                    else
                    {
                        IAppointmentItem appointmentItem = item as IAppointmentItem;
                        if (appointmentItem != null)
                        {
                            downloadState = appointmentItem.DownloadState;
                        }
                        else
                        {
                            if (item is ISharingItem)
                            {
                                // sharing response invitations are not stored in the MAPI database
                            }
                            else
                            {
                                object value = item.GetPropertyValue("DownloadState");
                                if (value != null)
                                {
                                    // The late-bound value is unboxed as an int. Example: 0 maps
                                    // to olHeaderOnly, while 1 or any other number maps to
                                    // olFullItem.
                                    downloadState = (int)value == 0 ? OlDownloadState.olHeaderOnly : OlDownloadState.olFullItem;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error", ex);
            }

            return downloadState;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetOutlookItemMessageClass(object item)
        {
            // Null for a null item, an item without a MessageClass value, or when reading fails.
            string messageClass = null;

            try
            {
                if (item != null)
                {
                    IMailItem mailItem = item as IMailItem;
                    if (mailItem != null)
                    {
                        messageClass = mailItem.MessageClass;
                    }
                    else
                    {
                        IAppointmentItem appointmentItem = item as IAppointmentItem;
                        if (appointmentItem != null)
                        {
                            messageClass = appointmentItem.MessageClass;
                        }
                        else
                        {
                            // Unlike the EntryID and DownloadState readers, sharing items are not
                            // special-cased here. Every non-mail, non-appointment item is read
                            // late-bound by name.
                            object value = item.GetPropertyValue("MessageClass");
                            if (value != null)
                            {
                                messageClass = value.ToString();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error", ex);
            }

            return messageClass;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsInspectorInEditMode(IInspector inspector)
        {
            // CurrentItem is wrapped so the item reference is released when the check ends,
            // whichever branch returns.
            using (ComReleaser<object> inspectorItem = inspector.CurrentItem.Create())
            {
                if (inspectorItem.HasComObject)
                {
                    IMailItem mailItem = inspectorItem.ComObject as IMailItem;
                    if (mailItem != null)
                    {
                        // A mail item counts as being edited while it is unsent. A received or
                        // sent message gives false.
                        return !mailItem.Sent;
                    }

                    IMeetingItem meetingItem = inspectorItem.ComObject as IMeetingItem;
                    if (meetingItem != null)
                    {
                        // Meeting items follow the same rule as mail: unsent means edit mode.
                        return !meetingItem.Sent;
                    }
                }
            }

            // Every other case counts as edit mode: no current item, or a type that is neither
            // mail nor meeting, such as an appointment or contact.
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetOutlookItemNotificationData(object item)
        {
            // Each supported item type is mapped to one specific string property. Any other type,
            // a null item or an error returns null.
            string nData = null;
            try
            {
                if (item != null)
                {
                    IMailItem mailItem = item as IMailItem;
                    if (mailItem != null)
                    {
                        // For mail items the value comes from ReplyRecipientNames. The post,
                        // appointment and meeting branches below read BillingInformation instead.
                        nData = mailItem.ReplyRecipientNames;
                    }
                    else
                    {
                        IPostItem postItem = item as IPostItem;
                        if (postItem != null)
                        {
                            nData = postItem.BillingInformation;
                        }
                        else
                        {
                            IAppointmentItem appointmentItem = item as IAppointmentItem;
                            if (appointmentItem != null)
                            {
                                nData = appointmentItem.BillingInformation;
                            }
                            else
                            {
                                IMeetingItem meetingItem = item as IMeetingItem;
                                if (meetingItem != null)
                                {
                                    nData = meetingItem.BillingInformation;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error", ex);
            }

            return nData;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Contact GetOutlookItemSenderContact(object item)
        {
            // Null for a null item or when reading the sender fails. Otherwise a Contact built
            // from an email address and a display name.
            Contact senderContact = null;

            try
            {
                if (item != null)
                {
                    IMailItem mailItem = item as IMailItem;
                    if (mailItem != null)
                    {
                        // Mail items supply sender address and name through typed properties. No
                        // property accessor is needed on this path.
                        senderContact = new Contact(mailItem.SenderEmailAddress, mailItem.SenderName);
                    }
                    else
                    {
                        // ReSharper disable once InconsistentNaming
                        var PropertyAccessor = GetOutlookItemPropertyAccessor(item);
                        // The accessor wrapper is disposed when this block ends, after both
                        // strings have been read.
                        using (PropertyAccessor)
                        {
                            // The MAPI sender email and sender name are read through the schema
                            // URLs that GetSchema builds from the property tags. Any exception is
                            // logged and null is returned.
                            string email = (string)PropertyAccessor.ComObject.GetProperty(GetSchema(MAPIPropertyTag.SENDER_EMAIL_ADDRESS_W));
                            string name = (string)PropertyAccessor.ComObject.GetProperty(GetSchema(MAPIPropertyTag.SENDER_NAME_W));

                            senderContact = new Contact(email, name);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error", ex);
            }

            return senderContact;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ComReleaser<IPropertyAccessor> GetOutlookItemPropertyAccessor(object item)
        {
            // Stays null on 2003 hosts, for null items and on errors, so callers must check
            // HasComObject.
            IPropertyAccessor propertyAccessor = null;
            try
            {
                // PropertyAccessor is not used on 2003; those hosts take the raw MAPI route in the
                // helpers that need properties.
                if (item != null && !SolvaTra.Common.Context.SolvaTraContext.Is2003())
                {
                    IMailItem mailItem = item as IMailItem;
                    if (mailItem != null)
                    {
                        propertyAccessor = mailItem.PropertyAccessor;
                    }
                    else
                    {
                        // For non-mail items the accessor is fetched late-bound and cast. An item
                        // without the property throws, and the catch below logs it.
                        propertyAccessor = (IPropertyAccessor)item.GetPropertyValue("PropertyAccessor");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error", ex);
            }

            return new ComReleaser<IPropertyAccessor>(propertyAccessor);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ComReleaser<IRecipients> GetOutlookItemRecipients(object item)
        {
            // Null on 2003, for null items, for post and contact items, and after any error.
            IRecipients recipients = null;
            try
            {
                if (item != null && !SolvaTra.Common.Context.SolvaTraContext.Is2003())
                {
                    IMailItem mailItem = item as IMailItem;
                    if (mailItem != null)
                    {
                        recipients = mailItem.Recipients;
                    }
                    else
                    {
                        IAppointmentItem appointmentItem = item as IAppointmentItem;
                        if (appointmentItem != null)
                        {
                            recipients = appointmentItem.Recipients;
                        }
                        else
                        {
                            // Post and contact items are skipped, so no late-bound Recipients read
                            // is attempted on them.
                            if (!(item is IPostItem) && !(item is IContactItem))
                            {
                                // Late-bound Recipients read for remaining item types, such as
                                // meeting items, cast to the IRecipients interface.
                                recipients = (IRecipients)item.GetPropertyValue("Recipients");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Error", ex);
            }

            return new ComReleaser<IRecipients>(recipients);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsOutlookItemHasAttachments(object item)
        {
            // False unless the item is non-null and its attachment property reads back as true.
            bool hasAttachments = false;

            try
            {
                if (item != null)
                {
                    object o = null;
                    // 2003 reads the property through the MAPI utilities with a numeric tag. Later
                    // versions read it through the item's PropertyAccessor.
                    if (SolvaTra.Common.Context.SolvaTraContext.Is2003())
                    {
                        o = MapiHelper.MapiUtils.HrGetOneProp(item, 236650507); // (long)MAPIPropertyTag.HASATTACH
                    }
                    else
                    {
                        // The accessor is released once the value has been read. An accessor that
                        // could not be obtained leaves the value null.
                        using (var prop = GetOutlookItemPropertyAccessor(item))
                        {
                            if (prop.HasComObject)
                            {
                                o = prop.ComObject.GetProperty(GetSchema(MAPIPropertyTag.HASATTACH));
                            }
                        }
                    }

                    // A missing value counts as no attachments; otherwise the boxed value is
                    // unboxed as a bool.
                    hasAttachments = o != null && (bool)o;
                }
            }
            catch (Exception ex)
            {
                Logger.Error(" Error", ex);
            }

            return hasAttachments;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ComReleaser<SolvaTra.Outlook.Common.Interop.IAttachments> GetOutlookItemAttachments(object item)
        {
            // No try/catch here: unlike the neighbouring readers, COM errors from the late-bound
            // read propagate to the caller.
            SolvaTra.Outlook.Common.Interop.IAttachments attachments = null;
            if (item != null)
            {
                if (item is IMailItem)
                {
                    attachments = ((IMailItem)item).Attachments;
                }
                else if (item is IPostItem)
                {
                    attachments = ((IPostItem)item).Attachments;
                }
                else if (item is IAppointmentItem)
                {
                    attachments = ((IAppointmentItem)item).Attachments;
                }
                else if (item is IMeetingItem)
                {
                    attachments = ((IMeetingItem)item).Attachments;
                }
                else
                {
                    // A soft cast to the interop IAttachments: anything else leaves attachments
                    // null, and the wrapper returned is then empty.
                    var outlookAttachments = item.GetPropertyValue("Attachments") as SolvaTra.Outlook.Common.Interop.IAttachments;
                    if (outlookAttachments != null)
                    {
                        attachments = outlookAttachments;
                    }
                }
            }

            return new ComReleaser<SolvaTra.Outlook.Common.Interop.IAttachments>(attachments);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void FilterView(IExplorer explorer, string filter)
        {
            // Rejects a null explorer up front. The argument name reported is "activeExplorer",
            // not the parameter's own name.
            ArgChecker.AssertArgNotNull(explorer, "activeExplorer");

            // The current view is wrapped so it is released when the method ends, after Save,
            // Apply and activation.
            using (ComReleaser<object> currentView = explorer.CurrentView.Create())
            {
                if (currentView.HasComObject)
                {
                    // 2003 views are filtered by rewriting their XML definition; later versions
                    // set the view's Filter property directly.
                    if (SolvaTra.Common.Context.SolvaTraContext.Is2003())
                    {
                        SetFilterXml(filter, explorer.CurrentView);
                    }
                    else
                    {
                        currentView.FailSafeSetProperty("Filter", filter);
                    }

                    // Save comes before the Apply calls. A failure in Save or Apply is not caught
                    // here and reaches the caller.
                    currentView.InvokeMethod("Save");
                    currentView.InvokeMethod("Apply");

                    // need to call apply twice!
                    currentView.InvokeMethod("Apply");
                    // Activating the explorer brings its window forward after the filtered view
                    // has been applied.
                    explorer.Activate();
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void OpenNewMail(string to = null, string subject = null, string htmlBody = null)
        {
            try
            {
                // CreateItem returns an untyped object, which is cast to IMailItem before To,
                // Subject and HTMLBody are set.
                IMailItem newMail = (IMailItem)OutlookContext.Context.HostApplication.CreateItem(OlItemType.olMailItem);
                // Null arguments are assigned as-is, so a call with no arguments opens a blank
                // message.
                newMail.To = to;
                newMail.Subject = subject;
                newMail.HTMLBody = htmlBody;
                // Display is called with the modal argument omitted. Errors are logged and
                // swallowed, so nothing is shown when creation fails.
                newMail.Display(Type.Missing);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception in open new mail", ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DisplayMailItem(string entryId)
        {
            try
            {
                Logger.DebugFormat("Displaying MailItem... [Id: {0}]", entryId);

                // Only items that really are mail items are shown. Any other item type yields an
                // empty wrapper, and nothing happens.
                using (var mailItem = GetOutlookItemByEntryId<IMailItem>(entryId))
                {
                    if (mailItem.HasComObject)
                    {
                        // Display(false) shows the item in a non-modal inspector, so the call
                        // returns without waiting for the window to close.
                        mailItem.ComObject.Display(false);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception in show email item", ex);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsCachedExchangeModeEnabled(rdoExchangeConnectionMode exchangeConnectionMode)
        {
            // Set by the switch: true for the listed connection modes and false for every other
            // value.
            bool cachedExchangeModeEnabled;
            switch (exchangeConnectionMode)
            {
                // The listed modes fall through to a single true result. Any mode not named here,
                // including ones added later to the enum, gives false.
                case rdoExchangeConnectionMode.olNoExchange:
                case rdoExchangeConnectionMode.olCachedConnectedFull:
                case rdoExchangeConnectionMode.olCachedConnectedDrizzle:
                case rdoExchangeConnectionMode.olCachedConnectedHeaders:
                case rdoExchangeConnectionMode.olCachedDisconnected:
                case rdoExchangeConnectionMode.olCachedOffline:
                    cachedExchangeModeEnabled = true;
                    break;
                default:
                    cachedExchangeModeEnabled = false;
                    break;
            }

            return cachedExchangeModeEnabled;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HideControl(ICommandBars commandBars, object controlId)
        {
            // Both arguments are checked before any COM call; the control id is reported under the
            // name "idMso".
            ArgChecker.AssertArgNotNull(commandBars, "commandBars");
            ArgChecker.AssertArgNotNull(controlId, "idMso");

            bool controlHidden = false;
            try
            {
                // FindControl searches all command bars for the id, leaving the type, tag and
                // visibility filters unspecified. The control found is released when the block
                // ends.
                using (ComReleaser<ICommandBarControl> formatTextButton = commandBars.FindControl(Type.Missing, controlId, Type.Missing, Type.Missing).Create())
                {
                    if (formatTextButton.HasComObject)
                    {
                        // Delete(true) removes the control temporarily, for the current session
                        // only. The method reports true only after the delete call returns.
                        formatTextButton.ComObject.Delete(true);
                        controlHidden = true;
                    }
                }
            }
            catch (Exception ex)
            {
                // Failure is logged as a warning, and false is returned to the caller.
                Logger.WarnFormatEx("Failed to hide control with id '{0}'. Ignore.", ex, controlId);
            }

            return controlHidden;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void RestartOutlookAddin()
        {
            // Process names are matched without the .exe extension. When no Outlook process is
            // found, nothing is attempted.
            var outlookProcesses = Process.GetProcessesByName("OUTLOOK");
            if (outlookProcesses.Any())
            {
                Log("Outlook process is running...");
                // Creates the application object from a fixed class id. The wrapper releases it
                // when the using block ends.
                using (ComReleaser<IApplication> outlookApp = ((IApplication)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("{0006F03A-0000-0000-C000-000000000046}")))).Create())
                {
                    using (ComReleaser<ICOMAddIns> comAddins = outlookApp.ComObject.COMAddIns.Create())
                    {
                        if (comAddins.HasComObject)
                        {
                            // Update refreshes the COM add-ins collection before the lookup by
                            // ProgId.
                            comAddins.ComObject.Update();
                            // The ProgId is boxed as an object because Item takes its index by
                            // reference.
                            object addInProgId = "EltaRel.AddinModule";
                            using (ComReleaser<ICOMAddIn> comAddin = comAddins.ComObject.Item(ref addInProgId).Create())
                            {
                                Log("Outlook Checking addin - " + comAddin.ComObject.ProgId);
                                if (comAddin.HasComObject)
                                {
                                    Log("Set connect to 'false' to disable...");
                                    // Disconnects, pauses 50 ms, then reconnects, so the add-in is
                                    // unloaded and loaded again within the running Outlook.
                                    comAddin.ComObject.Connect = false;
                                    Thread.Sleep(50);
                                    Log("Set connect to 'true' to enable...");
                                    comAddin.ComObject.Connect = true;
                                    Log("Done");
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // This branch writes to both the trace output and the logger. The running branch
                // uses the Log helper for the same pair.
                Trace.WriteLine("[OOS] Outlook is not running. no need to re-enable the add-in");
                Logger.Info("Outlook is not running. no need to re-enable the add-in.");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Log(string message)
        {
            // Each trace line carries a time of day with milliseconds, such as "14:03:07,125",
            // then a fixed prefix and the message.
            Trace.WriteLine(string.Format("{0} [OOS] RestartOutlookAddin: {1}", DateTime.Now.ToString("HH:mm:ss,fff"), message));
            // The same message also goes to the class logger at Info level, without the timestamp
            // or prefix.
            Logger.Info(message);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void DisableOutlookAddin()
        {
            // Same lookup as RestartOutlookAddin, but only disconnects and never reconnects the
            // add-in.
            var outlookProcesses = Process.GetProcessesByName("OUTLOOK");
            if (outlookProcesses.Any())
            {
                Logger.Info("DisableOutlookAddin - Outlook process is running.");
                using (ComReleaser<IApplication> outlookApp = ((IApplication)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("{0006F03A-0000-0000-C000-000000000046}")))).Create())
                {
                    using (ComReleaser<ICOMAddIns> comAddins = outlookApp.ComObject.COMAddIns.Create())
                    {
                        if (comAddins.HasComObject)
                        {
                            // Refreshes the add-ins list before fetching the add-in by ProgId.
                            comAddins.ComObject.Update();
                            object addInProgId = "EltaRel.AddinModule";
                            using (ComReleaser<ICOMAddIn> comAddin = comAddins.ComObject.Item(ref addInProgId).Create())
                            {
                                Logger.InfoFormat("Checking addin - {0}", comAddin.ComObject.ProgId);
                                if (comAddin.HasComObject)
                                {
                                    Logger.Info("DisableOutlookAddin - Found Solvatra addin, turning it off");
                                    // Connect set to false unloads the add-in from the running
                                    // Outlook. No reconnect follows.
                                    comAddin.ComObject.Connect = false;
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                Logger.Info("Outlook is not running. no need to disable the add-in.");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ExplorerContext GetExplorerContext(IRibbonControl ribbonControl)
        {
            ArgChecker.AssertArgNotNull(ribbonControl, "ribbonControl");

            // A ribbon control's Context is the window that hosts it. The wrapper releases that
            // object when the block ends.
            using (ComReleaser<object> ribbonControlObject = ribbonControl.Context.Create())
            {
                IExplorer explorer = ribbonControlObject.ComObject as IExplorer;
                // Only explorer-hosted ribbons produce a context. Inspector ribbons and other
                // hosts return null.
                if (explorer != null)
                {
                    // The explorer context is looked up by the explorer's window handle, the same
                    // key ClearSelectedItemAndContacts uses.
                    return OutlookContext.Context.GetExplorerContext(explorer.GetWindowHandleId());
                }
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static InspectorContext GetInspectorContext(IRibbonControl ribbonControl)
        {
            ArgChecker.AssertArgNotNull(ribbonControl, "ribbonControl");

            using (ComReleaser<object> ribbonControlObject = ribbonControl.Context.Create())
            {
                IInspector inspector = ribbonControlObject.ComObject as IInspector;
                // Mirror of GetExplorerContext: only inspector-hosted ribbons give a context,
                // looked up by window handle.
                if (inspector != null)
                {
                    return OutlookContext.Context.GetInspectorContext(inspector.GetWindowHandleId());
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the window handle of the currently active explorer
        /// </summary>
        /// <returns>handle pointer of the window</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IntPtr GetActiveExplorerHandle()
        {
            using (ComReleaser<IExplorer> activeExplorer = GetActiveExplorer())
            {
                if (activeExplorer.HasComObject)
                {
                    // The handle is read while the explorer wrapper is still alive. The wrapper is
                    // released on return.
                    return activeExplorer.ComObject.GetWindowHandleId();
                }
            }

            // IntPtr.Zero means no explorer window is currently active.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Gets the window handle of the currently active window (explorer or inspector)
        /// </summary>
        /// <returns>handle pointer of the window</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IntPtr GetActiveWindowHandle()
        {
            // ActiveWindow can be an explorer or an inspector, so it is handled as a plain object
            // and its handle is read through GetOutlookWindowHandle.
            using (ComReleaser<object> activeWindow = OutlookContext.Context.HostApplication.ActiveWindow().Create())
            {
                if (activeWindow.HasComObject)
                {
                    return activeWindow.ComObject.GetOutlookWindowHandle();
                }
            }

            return IntPtr.Zero;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static ComReleaser<IExplorer> GetExplorerById(IntPtr explorerId)
        {
            using (ComReleaser<IExplorers> explorers = OutlookContext.Context.HostApplication.Explorers.Create())
            {
                // The count is read once. The loop runs from 1 to that count inclusive, because
                // the Explorers collection is indexed from 1.
                int explorersCount = explorers.ComObject.Count;
                for (int index = 1; index <= explorersCount; index++)
                {
                    // Each explorer is wrapped as it is visited. Only the matching one escapes the
                    // loop; the caller must then dispose it.
                    ComReleaser<IExplorer> currentExplorer = explorers.ComObject[index].Create();
                    if (currentExplorer.ComObject.GetWindowHandleId() == explorerId)
                    {
                        return currentExplorer;
                    }

                    // Non-matching explorers are released right away, so none of the references
                    // visited in the loop is left open.
                    currentExplorer.SafeDispose(true);
                }
            }

            // An empty wrapper signals that no open explorer has the given handle.
            return new ComReleaser<IExplorer>(null);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Catch all by design")]
        public static void ExecuteCommandBar(int controlId)
        {
            // The control id is passed as text to ODC under the "ExecuteCommandBar" label;
            // Successful stays false unless Execute returns.
            using (var odc = new ODC("ExecuteCommandBar", controlId.ToString(), 0))
            {
                try
                {
                    using (ComReleaser<IExplorer> activeExplorer = GetActiveExplorer())
                    {
                        using (ComReleaser<ICommandBars> commandBarsObj = activeExplorer.ComObject.CommandBars.Create())
                        {
                            // The control is looked up by id across the active explorer's command
                            // bars. A control that is not found leads to an exception, which is
                            // logged below.
                            using (ComReleaser<ICommandBarControl> commandBarControlObj = commandBarsObj.ComObject.FindControl(Type.Missing, controlId, Type.Missing, Type.Missing).Create())
                            {
                                commandBarControlObj.ComObject.Execute();
                                // Marked successful only after Execute returns without throwing.
                                odc.Successful = true;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Errors, including a missing explorer or control, are logged as warnings and
                    // not rethrown.
                    Logger.WarnFormatEx("Failed to execute command bar control [{0}]", ex, controlId);
                }
            }
        }
         
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "Catch all by design")]
        public static void ExecuteCommandMso(string idMso)
        {
            // An empty or null idMso is rejected before the ODC scope is opened, so no scope is
            // opened for that call.
            ArgChecker.AssertArgNotNullOrEmpty(idMso, "idMso");

            // Reuses the "ExecuteCommandBar" label with the idMso text, so both command helpers
            // are recorded under one name.
            using (var odc = new ODC("ExecuteCommandBar", idMso, 0))
            {
                try
                {
                    using (ComReleaser<IExplorer> activeExplorer = GetActiveExplorer())
                    {
                        using (ComReleaser<ICommandBars> commandBarsObj = activeExplorer.ComObject.CommandBars.Create())
                        {
                            // ExecuteMso runs the built-in command by its idMso on the active
                            // explorer's command bars.
                            commandBarsObj.ComObject.ExecuteMso(idMso);
                            odc.Successful = true;
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.WarnFormatEx("Failed to execute command mso [{0}]", ex, idMso);
                }
            }
        }

        /// <summary>
        /// checks if an outlook item <see cref="IMailItem"/> is a mail item type (i.e. message class is IPM.Note)
        /// </summary>
        /// <param name="item">the outlook item, can be any outlook item</param>
        /// <returns>true if the item is a mail item</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsMailItem(object item)
        {
            // Delegates to the string overload, so a null item or an unreadable message class
            // returns false.
            return IsMailItem(GetOutlookItemMessageClass(item));
        }

        /// <summary>
        /// checks if a message class string represents a mail item
        /// </summary>
        /// <param name="messageClass">message class string</param>
        /// <returns>true if messageClass represents a mail item type</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsMailItem(string messageClass)
        {
            const string MailMessageClass = "IPM.Note";
            // A case-insensitive prefix test. Examples: "IPM.Note" and "ipm.note.smime" give true,
            // while "IPM.Appointment" and null give false.
            return
                messageClass != null &&
                messageClass.StartsWith(MailMessageClass, StringComparison.OrdinalIgnoreCase);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetItemsCount(IMAPIFolder folder)
        {
            // The Items collection is released after Count is read. A null folder is not guarded
            // and throws.
            using (ComReleaser<IItems> items = folder.Items.Create())
            {
                return items.ComObject.Count;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetSchema(MAPIPropertyTag propertyTag)
        {
            // The tag is written as eight uppercase hex digits and appended to the MAPI proptag
            // schema prefix. Example: a tag value of 0x1A becomes ".../proptag/0x0000001A".
            return string.Format("http://schemas.microsoft.com/mapi/proptag/0x{0}", ((uint)propertyTag).ToString("X8"));
        }

        #region Private Methods

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void SetFilterXml(string filter, object view)
        {
            // The view's definition is read late-bound as an XML string. A null result leaves the
            // view untouched and only logs a debug message.
            string viewXml = view.GetPropertyValue("XML") as string;
            if (viewXml != null)
            {
                Logger.Debug("Found filter xml");
                // The search is done on a lower-cased copy, so a filter element in any letter case
                // is found. The indices are then applied to the original string.
                if (viewXml.ToLower().Contains("<filter>"))
                {
                    int beginFilterIndex = viewXml.ToLower().IndexOf("<filter>", StringComparison.Ordinal);
                    // Nine is the length of "</filter>", so the end index points just past the
                    // closing tag. Example: in "<view><filter>a</filter></view>", begin is 6 and
                    // end is 15 + 9 = 24. Removing 18 characters gives "<view></view>".
                    int endFilterIndex = viewXml.ToLower().IndexOf("</filter>", StringComparison.Ordinal) + 9;
                    viewXml = viewXml.Remove(beginFilterIndex, endFilterIndex - beginFilterIndex);
                }

                // The new filter element is inserted just before the closing tag of the root
                // element rather than put back where the old one was. Any earlier filter element
                // has already been cut out, so at most one remains.
                int rootCloseIndex = viewXml.LastIndexOf("</", StringComparison.Ordinal);
                // Continuing that example: the last "</" is at index 6, so filter x yields
                // "<view><filter>x</filter></view>". XML with no "</" at all gets the element
                // appended at the end.
                viewXml = rootCloseIndex >= 0
                    ? viewXml.Insert(rootCloseIndex, string.Format("<filter>{0}</filter>", filter))
                    : viewXml + string.Format("<filter>{0}</filter>", filter);
                // The rewritten XML is written back to the same view. FilterView then saves and
                // applies it.
                view.FailSafeSetProperty("XML", viewXml);
            }
            else
            {
                // Without XML nothing is filtered, and FilterView still goes on to save and apply
                // the view.
                Logger.Debug("No filter xml found");
            }
        }

        #endregion
    }
}
