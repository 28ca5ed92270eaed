/*
 * Static extension methods over RDO store, mail and folder objects, Outlook interop objects and
 * WinForms controls. They cover store type checks and file sizes, reading and writing attachment
 * MAPI properties, waiting on search folder rebuilds, message class tests, transport headers and
 * finding the native window handle of an Outlook explorer or inspector. Many methods catch and log
 * exceptions and fall back to false, null, zero or IntPtr.Zero instead of throwing. The attachment
 * setters prefer the late-bound PropertyAccessor object and fall back to a raw MAPI write on
 * MAPIOBJECT. Window lookup runs through GetOutlookWindowHandle, which checks the object's Class
 * and hands off to GetWindowHandle, with a caption-swapping search for version 11 Word mail
 * windows.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Xml.Linq;
using SolvaTra.Common;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Win32;
using SolvaTra.Outlook.Common.CustomRegions;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Outlook.Common.Mapi;
using SolvatraRedLib;

namespace SolvaTra.Outlook.Common
{
    /// <summary>
    /// Outlook extension methods
    /// </summary>
    public static class Extensions
    {
        #region private members

        /// <summary>
        /// Logger named after the declaring type, resolved through reflection when the class is
        /// initialized, and shared by every method here.
        /// </summary>
        private static readonly ILog LOG = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Determines whether [is exchange mail store] [the specified store].
        /// </summary>
        /// <param name="store">The store.</param>
        /// <returns>
        /// 	<c>true</c> if [is exchange mail store] [the specified store]; otherwise, <c>false</c>.
        /// </returns>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool IsExchangeMailStore(this IRDOStore store)
        {
            // Returns true only when the store object implements IRDOExchangeMailboxStore. A null
            // store or any exception during the type test gives false, and the exception is logged
            // as a warning.
            try
            {
                if (store != null)
                {
                    return store is IRDOExchangeMailboxStore;
                }
            }
            catch(Exception ex)
            {
                LOG.Warn("Error", ex);
            }

            return false;
        }

        /// <summary>
        /// Determines whether [is exchange public folders store] [the specified store].
        /// </summary>
        /// <param name="store">The store.</param>
        /// <returns>
        /// 	<c>true</c> if [is exchange public folders store] [the specified store]; otherwise, <c>false</c>.
        /// </returns>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool IsExchangePublicFoldersStore(this IRDOStore store)
        {
            // Same pattern as IsExchangeMailStore, but tests for IRDOExchangePublicFoldersStore,
            // so a mailbox store returns false here.
            try
            {
                if (store != null)
                {
                    return store is IRDOExchangePublicFoldersStore;
                }
            }
            catch(Exception ex)
            {
                LOG.Warn("Error", ex);
            }

            return false;
        }

        /// <summary>
        /// Determines whether [is exchange online store] [the specified store].
        /// </summary>
        /// <param name="store">The store.</param>
        /// <returns>
        /// 	<c>true</c> if [is exchange online store] [the specified store]; otherwise, <c>false</c>.
        /// </returns>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool IsExchangeOnlineStore(this IRDOStore store)
        {
            // A store counts as online only when it is an Exchange mailbox store that is not in
            // cached mode. A cached mailbox, a public folders store, a PST store, a null store or
            // an exception all give false.
            try
            {
                if (store != null)
                {
                    var mailboxStore = store as IRDOExchangeMailboxStore;
                    if (mailboxStore != null)
                    {
                        if(!mailboxStore.IsCached)
                            return true;
                    }
                }
            }
            catch(Exception ex)
            {
                LOG.Warn("Error", ex);
            }

            return false;
        }

        /// <summary>
        /// Gets the store record key.
        /// </summary>
        /// <param name="store">The store.</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetStoreRecordKey(this RDOStore store)
        {
            // Reads the raw store record key through the Fields indexer and renders it as hex.
            // There is no try block or null check on store, so a null store or a failing property
            // read throws to the caller.
            object recordKeyBytes = ((IRDOStore) store).Fields[MAPIPropertyTag.STORE_RECORD_KEY];
            // A store without the property yields null rather than an empty string.
            if (recordKeyBytes == null)
                return null;

            return CommonUtils.BytesToHexString(recordKeyBytes);
        }

        /// <summary>
        /// Gets the size of the store file.
        /// </summary>
        /// <param name="store">The store.</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static long GetStoreFileSize(this RDOStore store)
        {
            // Stays 0 unless a path is found and the file length is read. Any failure, such as a
            // path whose file does not exist, is logged and 0 is returned.
            long size = 0;

            try
            {
                string storeFilePath = null;

                // PST File
                var pstStore = store as RDOPstStore;
                // PST stores are tested first, then Exchange mailbox stores through their offline
                // file path. Any other store type leaves the path null.
                if (pstStore != null)
                {
                    storeFilePath = pstStore.PstPath;
                }
                else
                {
                    // OST File
                    var exchangeMailboxStore = store as RDOExchangeMailboxStore;
                    if (exchangeMailboxStore != null)
                    {
                        storeFilePath = exchangeMailboxStore.OstPath;
                    }
                }

                // A null or empty path short-circuits to 0 without touching the file system.
                // Otherwise the result is the on-disk length in bytes of the PST or OST file.
                size = String.IsNullOrEmpty(storeFilePath) ? 0 : new System.IO.FileInfo(storeFilePath).Length;
            }
            catch (Exception ex)
            {
                LOG.Error("Exception in get store file size", ex);
            }

            return size;
        }

        #region BodyFormat

        /// <summary>
        /// Sets the body format.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="bodyFormat">The body format.</param>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetBodyFormat(this IPostItem item, int bodyFormat)
        {
            // Writes BodyFormat by name through the late-bound FailSafeSetProperty helper. The int
            // is passed straight through, with no range check here.
            item.FailSafeSetProperty("BodyFormat", bodyFormat);
        }

        #endregion

        #region Attachment

        /// <summary>
        /// Gets the CID.
        /// </summary>
        /// <param name="attachment">The attachment.</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetCid(this IAttachment attachment)
        {
            // Reads the wide-string content ID through MapiHelper. A null attachment, a property
            // value that is not a string (via the as-cast) or an exception all yield null.
            if (attachment != null)
            {
                try
                {
                    return MapiHelper.GetProperty(attachment, (int) MAPIPropertyTag.ATTACH_CONTENT_ID_W) as string;
                }
                catch (Exception ex)
                {
                    LOG.Error("Error getting attachment cid.", ex);
                }
            }
            return null;
        }

        /// <summary>
        /// Gets the is hidden.
        /// </summary>
        /// <param name="attachment">The attachment.</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool GetIsHidden(this IAttachment attachment)
        {
            if (attachment != null)
            {
                try
                {
                    var obj = MapiHelper.GetProperty(attachment, (int) MAPIPropertyTag.ATTACHMENT_HIDDEN);
                    // Only a boxed bool equal to true counts as hidden. A missing property, a
                    // value of another type or a read error gives false.
                    return obj is bool && (bool) obj;
                }
                catch (Exception ex)
                {
                    LOG.Error("Error getting attachment ATTACHMENT_HIDDEN.", ex);
                }
            }
            return false;
        }
        /// <summary>
        /// Sets the cid.
        /// </summary>
        /// <param name="attachment">The attachment.</param>
        /// <param name="cid">The cid.</param>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetCid(this IAttachment attachment, string cid)
        {
            if (attachment != null)
            {
                // Any exception from either write path is logged and swallowed, so callers get no
                // signal that the content ID was not set.
                try
                {
                    var propertyAccessorObj = attachment.FailSafeGetPropertyValue("PropertyAccessor");
                    // When FailSafeGetPropertyValue gives null, the value is written with
                    // HrSetOneProp on the attachment's MAPIOBJECT instead.
                    if(propertyAccessorObj != null)
                    {
                        // PropertyAccessor takes a schema name built from the wide tag, as does
                        // the raw MAPI fallback below.
                        propertyAccessorObj.InvokeMethod("SetProperty",
                                                         new object[]
                                                             {
                                                                 OutlookHelper.GetSchema(MAPIPropertyTag.ATTACH_CONTENT_ID_W),
                                                                 cid
                                                             });
                    }
                    else
                    {
                        // The fallback passes the numeric tag rather than a schema string. The
                        // final true argument is passed unchanged by all three setters.
                        MapiHelper.MapiUtils.HrSetOneProp(attachment.MAPIOBJECT, (int) MAPIPropertyTag.ATTACH_CONTENT_ID_W,
                                                           cid,
                                                           true);
                    }
                }
                catch (Exception ex)
                {
                    LOG.Error("Error setting attachment cid.", ex);
                }
            }
        }

        /// <summary>
        /// Sets the MIME tag.
        /// </summary>
        /// <param name="attachment">The attachment.</param>
        /// <param name="mimeTag">The value.</param>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetMimeTag(this IAttachment attachment, string mimeTag)
        {
            if (attachment != null)
            {
                try
                {
                    // Same PropertyAccessor-then-MAPI order as SetCid, applied to the wide MIME
                    // tag. Errors are logged and swallowed.
                    var propertyAccessorObj = attachment.FailSafeGetPropertyValue("PropertyAccessor");
                    if (propertyAccessorObj != null)
                    {
                        propertyAccessorObj.InvokeMethod("SetProperty",
                                                         new object[]
                                                             {
                                                                 OutlookHelper.GetSchema(MAPIPropertyTag.ATTACH_MIME_TAG_W),
                                                                 mimeTag
                                                             });
                    }
                    else
                    {
                        MapiHelper.MapiUtils.HrSetOneProp(attachment.MAPIOBJECT, (int) MAPIPropertyTag.ATTACH_MIME_TAG_W,
                                                          mimeTag,
                                                          true);
                    }
                }
                catch (Exception ex)
                {
                    LOG.Error("Error setting attachment cid.", ex);
                }
            }
        }


        /// <summary>
        /// Sets the is hidden.
        /// </summary>
        /// <param name="attachment">The attachment.</param>
        /// <param name="hidden">if set to <c>true</c> [hidden].</param>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetIsHidden(this IAttachment attachment, bool hidden)
        {
            if (attachment != null)
            {
                try
                {
                    // Same two-path write as SetCid, here for the hidden flag.
                    var propertyAccessorObj = attachment.FailSafeGetPropertyValue("PropertyAccessor");
                    if (propertyAccessorObj != null)
                    {
                        // On this path the flag is passed as a bool, the same as the MAPI
                        // fallback.
                        propertyAccessorObj.InvokeMethod("SetProperty",
                                                         new object[]
                                                             {
                                                                 OutlookHelper.GetSchema(MAPIPropertyTag.ATTACHMENT_HIDDEN),
                                                                 hidden
                                                             });
                    }
                    else
                    {
                        MapiHelper.MapiUtils.HrSetOneProp(attachment.MAPIOBJECT, (int) MAPIPropertyTag.ATTACHMENT_HIDDEN,
                                                          hidden,
                                                          true);
                    }
                }
                catch (Exception ex)
                {
                    LOG.Error("Error setting attachment is hidden.", ex);
                }
            }
        }

        #endregion

        #region Search

        /// <summary>
        /// Waits for search rebuild results.
        /// </summary>
        /// <param name="searchFolder">The search folder.</param>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void WaitForResults(this IRDOSearchFolder searchFolder)
        {
            // Polls once a second while the search folder is both running and rebuilding. When a
            // rebuild has gone on for more than a minute since the last start, Start is called
            // again and the clock resets. There is no overall limit, so the calling thread blocks
            // until IsRunning or IsRebuild turns false.
            var startDate = DateTime.UtcNow;
            while (searchFolder.IsRunning && searchFolder.IsRebuild)
            {
                // With one-second sleeps, the first restart comes on the first check after 60
                // seconds have passed, about 61 seconds in, and then roughly every minute after
                // that.
                if (DateTime.UtcNow - startDate > TimeSpan.FromMinutes(1))
                {
                    searchFolder.Start();
                    startDate = DateTime.UtcNow;
                }

                LOG.Info("Wait for search folder rebuild...");
                System.Threading.Thread.Sleep(1000);
            }

            // The final count goes through GetItemsCount, which opens and disposes the Items
            // collection.
            LOG.InfoFormat("Search folder ready [{0} Items]", searchFolder.GetItemsCount());
        }

        /// <summary>
        /// Gets the items count.
        /// </summary>
        /// <param name="folder">The folder.</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int GetItemsCount(this IRDOFolder folder)
        {
            // A null folder counts as 0 items.
            if (folder == null)
                return 0;

            // The Items collection is wrapped so that it is disposed once Count has been read,
            // even if reading Count throws.
            using (var itemsComReleaser = ComReleaser.Create(folder.Items))
            {
                return itemsComReleaser.ComObject.Count;
            }
        }

        #endregion

        #region Outlook Window

        /// <summary>
        /// Gets the window handle id.
        /// </summary>
        /// <param name="explorer">The explorer.</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static IntPtr GetWindowHandleId(this IExplorer explorer)
        {
            // Null explorers return IntPtr.Zero here, before reaching GetOutlookWindowHandle,
            // which asserts that its argument is not null.
            if (explorer == null)
                return IntPtr.Zero;

            return GetOutlookWindowHandle(explorer);
        }

        /// <summary>
        /// Gets the window id.
        /// </summary>
        /// <param name="inspector">The inspector.</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static IntPtr GetWindowHandleId(this IInspector inspector)
        {
            // Same null guard as the explorer overload.
            if (inspector == null)
                return IntPtr.Zero;

            return GetOutlookWindowHandle(inspector);
        }

        /// <summary>
        /// Gets the outlook window handle.
        /// </summary>
        /// <param name="outlookWindow">The outlook window.</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static IntPtr GetOutlookWindowHandle(this object outlookWindow)
        {
            ArgChecker.AssertArgNotNull(outlookWindow, "outlookWindow");

            try
            {
                // This local is written inside the delegate and read after InvokeForm returns, so
                // the result relies on InvokeForm having run the delegate by then.
                IntPtr result = IntPtr.Zero;
                OutlookContext.Context.InvokeForm(() =>
                                                      {
                                                          const int olExplorer = 34;
                                                          const int olInspector = 35;

                                                          var classProp =
                                                              outlookWindow.GetPropertyValue<int>("Class");
                                                          // Only objects whose Class is 34 (olExplorer) or 35
                                                          // (olInspector) are accepted. Any other class
                                                          // throws, and the outer catch logs it and returns
                                                          // IntPtr.Zero.
                                                          if (classProp == olExplorer || classProp == olInspector)
                                                          {
                                                              // The Office version from OutlookContext decides
                                                              // whether the version 11 Word mail fallback in
                                                              // GetWindowHandle can apply.
                                                              result =
                                                                  GetWindowHandle(
                                                                      outlookWindow,
                                                                      OutlookContext.Context.OfficeVersion);
                                                          }
                                                          else
                                                              throw new Exception(
                                                                  string.Format(
                                                                      "The Outlook class is not supported by this method [{0}]",
                                                                      classProp));
                                                      });

                return result;
            }
            catch (Exception ex)
            {
                LOG.Error("Exception in get outlook window handle", ex);
                return IntPtr.Zero;
            }
        }

        
        #endregion

        /// <summary>
        /// check if item is Named View. errors might happen (TRANSPORT_MESSAGE_HEADERS from undisclosed recipients)
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool IsNamedView(this RDOMail item)
        {
            // Exact, case-sensitive comparison with the named-view message class. A null
            // MessageClass simply gives false.
            return item.MessageClass == "IPM.Microsoft.FolderDesign.NamedView";
        }

        /// <summary>
        /// Determines whether [is mail item] [the specified item].
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns>
        /// 	<c>true</c> if [is mail item] [the specified item]; otherwise, <c>false</c>.
        /// </returns>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool IsMailItem(this RDOMail item)
        {
            // Case-insensitive prefix test, so IPM.Note and its subclasses such as IPM.Note.SMIME
            // all match. Unlike IsNamedView, a null MessageClass throws here.
            return item.MessageClass.StartsWith("IPM.Note", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Finds the parent custom region.
        /// </summary>
        /// <param name="control">The control.</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static ExplorerCustomRegionControlBase FindParentCustomRegion(this Control control)
        {
            // Starts with the control itself, so a custom region control returns itself. Otherwise
            // it climbs the Parent links until it finds a match or reaches the top, and returns
            // null when there is no match or control is null.
            for (var ctrl = control; ctrl != null; ctrl = ctrl.Parent)
            {
                if (ctrl is ExplorerCustomRegionControlBase)
                    return (ExplorerCustomRegionControlBase) ctrl;
            }

            return null;
        }

        /// <summary>
        /// Gets the transport header.
        /// </summary>
        /// <param name="propertyAccessor">The property accessor.</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetTransportHeader(this IPropertyAccessor propertyAccessor)
        {
            if (propertyAccessor == null)
                return null;

            // The wide transport headers property is read by its schema name. A null value passes
            // the cast and returns null, while a non-string value throws InvalidCastException.
            return (string)propertyAccessor.GetProperty(OutlookHelper.GetSchema(MAPIPropertyTag.TRANSPORT_MESSAGE_HEADERS_W));
        }

        /// <summary>
        /// Gets the transport header.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetTransportHeader(this IRDOMail item)
        {
            if(item == null)
                return null;

            // Uses the same schema name as a key into the RDO Fields indexer, so both overloads
            // read the same property.
            return (string) item.Fields[OutlookHelper.GetSchema(MAPIPropertyTag.TRANSPORT_MESSAGE_HEADERS_W)];
        }

        /// <summary>
        /// Gets the window handle.
        /// </summary>
        /// <param name="outlookWindow">The outlook window.</param>
        /// <param name="outlookVersion">The outlook context.</param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static IntPtr GetWindowHandle(object outlookWindow, int outlookVersion)
        {
            // IOLEWindow is tried first for every version. The Word mail path is used only when
            // that interface is absent, the version is 11 and IsWordMail is true.
            var oleWindow = outlookWindow as IOLEWindow;

            if (oleWindow != null)
            {
            	IntPtr hwnd;
				oleWindow.GetWindow(out hwnd);
                return hwnd;
            }
            else if (outlookVersion == 11 && outlookWindow.FailSafeGetPropertyValue<bool>("IsWordMail"))
            {
                /*
                 * Get the Window handle by forcing word mail window to be active, then change the caption to a known
                 * value until we find the matching window. Because different computers name the word document differently
                 * just getting the Caption etc is not enough, must always force it to be active to get current value.
                 */
                return GetOutlook2003Window(outlookWindow);
            }
            else
            {
                // Every other case logs a warning and returns IntPtr.Zero, which
                // GetOutlookWindowHandle passes on to its caller.
                LOG.Warn("Failed to get outlook handle, Not IOLEWindow and not word for 2003");
                return IntPtr.Zero;
            }
        }

        [System.Runtime.CompilerServices.MethodImplAttribute(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static IntPtr GetOutlook2003Window(object outlookWindow)
        {
            // Both the Word editor and its active window are wrapped so they are disposed on every
            // exit path, including when there is no active window.
            using (var wordEditor = ComReleaser.Create(outlookWindow.FailSafeGetPropertyValue("WordEditor")))
            {
                using (var wordWindow = ComReleaser.Create(wordEditor.ComObject.FailSafeGetPropertyValue("ActiveWindow")))
                {
                    IntPtr result = IntPtr.Zero;
                    if (wordWindow.HasComObject)
                    {
                        string oldCaption = wordWindow.ComObject.FailSafeGetPropertyValue<string>("Caption");
                        // An empty caption falls back to the document Name, so the later restore
                        // writes something non-empty where possible.
                        if (oldCaption.IsNullOrEmpty())
                        {
                            oldCaption = wordEditor.ComObject.FailSafeGetPropertyValue<string>("Name");
                        }
                        // A fresh GUID caption gives the window a title that no other top-level
                        // window should share, so the window can be matched by class and title.
                        var guidCaption = Guid.NewGuid().ToString();
                        wordWindow.ComObject.FailSafeSetProperty("Caption", guidCaption);
                        // Searches the top-level windows (children of the desktop) of class
                        // OpusApp for one whose title equals the GUID, starting from the first.
                        result = User32.FindWindowEx(User32.GetDesktopWindow(), IntPtr.Zero, "OpusApp", guidCaption);
                        // The original caption is restored only after the search, because the
                        // search needs the GUID title in place.
                        wordWindow.ComObject.FailSafeSetProperty("Caption", oldCaption);
                    }
                    return result;
                }
            }
        }

        #endregion
    }
}
