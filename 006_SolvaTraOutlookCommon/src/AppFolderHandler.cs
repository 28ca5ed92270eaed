/*
 * Finds or creates one application folder in the default MAPI store on first use and keeps its
 * entry id in an instance field. Later calls reopen the folder by that id, either as an Outlook
 * folder or as an RDO folder. The private lookup looks under the IPM root first. On versions after
 * 2003 it then looks under the store root, and it creates the folder where neither holds it.
 * Explorer switching goes through each explorer's context: entering the folder stores the
 * explorer's current folder id in LastFolderId, and leaving needs both that id and the app folder
 * as the current folder, so a switch in must come before a switch back.
 */
using System;
using SolvaTra.Common;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Context;
using SolvaTra.Common.Logging;
using SolvaTra.Outlook.Common.Entities;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Outlook.Common.Mapi;
using SolvatraRedLib;
using System.Windows.Forms;

namespace SolvaTra.Outlook.Common
{
    /// <summary>
    /// Locates or creates the hidden "Minevio Super Search" folder in the default store, caches its
    /// entry id, and moves explorers into it and back out.
    /// </summary>
    public sealed class AppFolderHandler
    {
        private static readonly ILog LOGGER = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Null until GetRdOappFolder succeeds; both public getters treat null as the signal to run
        /// the find-or-create path, and otherwise open the folder by this id.
        /// </summary>
        private String _appFolderEntryId;

        /// <summary>
        /// Returns null until GetOutlookAppFolder or GetRdoAppFolder has run once with success.
        /// </summary>
        public String AppFolderEntryId {[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get
            {
                return _appFolderEntryId;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ComReleaser<IMAPIFolder> GetOutlookAppFolder()
        {
            if (_appFolderEntryId == null)
            {
                // The folder found here is wanted only because the lookup fills _appFolderEntryId,
                // so it is released at once and the folder is reopened by id through the Outlook
                // object model.
                using (ComReleaser.Create<RDOFolder>(GetRdOappFolder())) { }
            }
            return OutlookHelper.GetFolderByEntryId(_appFolderEntryId);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ComReleaser<RDOFolder> GetRdoAppFolder()
        {
            if (_appFolderEntryId == null)
            {
                // On the first call the folder just found or created is returned wrapped, so the
                // caller releases it; later calls reopen it by the cached id.
                return ComReleaser.Create<RDOFolder>(GetRdOappFolder());
            }
            return MapiHelper.GetRdoFolder(_appFolderEntryId);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SwitchToAppFolder(IntPtr explorerId)
        {
            ExplorerContext explCnx = OutlookContext.Context.GetExplorerContext(explorerId);
            // Skipping while the app folder is already shown keeps LastFolderId from being
            // overwritten with the app folder's own id, which would leave BackToLastFolder
            // returning to the same folder.
            if (explCnx.CurrentFolderIdentity != OutlookFolderIdentity.MinevioApplicationFolder)
            {
                using (ComReleaser<IExplorer> explCom = OutlookHelper.GetExplorerById(explorerId))
                {
                    using (ComReleaser<IMAPIFolder> currentFolder = OutlookHelper.GetCurrentFolder(explCom.ComObject))
                    {
                        // Recorded before the view changes so BackToLastFolder can reopen this
                        // folder later.
                        explCnx.LastFolderId = currentFolder.ComObject.EntryID;
                    }
                    // GetOutlookAppFolder resolves and caches the folder id first if no earlier
                    // call has done so.
                    explCom.ComObject.CurrentFolder = GetOutlookAppFolder().UnwrapComObject();
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void SaveCurrentFolder(IntPtr explorerId)
        {
            ExplorerContext explCnx = OutlookContext.Context.GetExplorerContext(explorerId);
            // Records the current folder the way SwitchToAppFolder does, but leaves the explorer
            // where it is; it does nothing while the app folder is current.
            if (explCnx.CurrentFolderIdentity != OutlookFolderIdentity.MinevioApplicationFolder)
            {
                using (ComReleaser<IExplorer> explCom = OutlookHelper.GetExplorerById(explorerId))
                {
                    using (ComReleaser<IMAPIFolder> currentFolder = OutlookHelper.GetCurrentFolder(explCom.ComObject))
                    {
                        explCnx.LastFolderId = currentFolder.ComObject.EntryID;
                    }
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void BackToLastFolder(IntPtr explorerId)
        {
            ExplorerContext explCnx = OutlookContext.Context.GetExplorerContext(explorerId);
            // Without a saved id there is nothing to reopen, and outside the app folder the user's
            // current folder is left alone; LastFolderId is not cleared afterwards, so the next
            // switch in replaces it.
            if (explCnx.LastFolderId != null && explCnx.CurrentFolderIdentity == OutlookFolderIdentity.MinevioApplicationFolder)
            {
                using (ComReleaser<IExplorer> explCom = OutlookHelper.GetExplorerById(explorerId))
                {
                    using (ComReleaser<IMAPIFolder> lastFolder = OutlookHelper.GetFolderByEntryId(explCnx.LastFolderId))
                    {
                        explCom.ComObject.CurrentFolder = lastFolder.UnwrapComObject();
                    }
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private RDOFolder GetRdOappFolder()
        {
            // Any failure in the lookup, the creation or the property write is rethrown with a
            // fixed message, and _appFolderEntryId stays null, so the next call searches again.
            try
            {
                RDOFolder2 appFolder;
                using (ComReleaser<RDOStore> defaultStore = MapiHelper.DefaultStore)
                {
                    LOGGER.Debug("Try find existing app folder on IPM root...");
                    using (ComReleaser<RDOFolder> dataRoot = ComReleaser.Create<RDOFolder>(defaultStore.ComObject.IPMRootFolder))
                    using (ComReleaser<RDOFolders> ipmRootFolders = ComReleaser.Create<RDOFolders>(dataRoot.ComObject.Folders))
                    {
                        // A null result is treated as "not found" by the checks below.
                        appFolder = (RDOFolder2)ipmRootFolders.ComObject["Minevio Super Search"];
                        if (appFolder == null)
                        {
                            // On 2003 the store root is skipped and the folder goes straight under
                            // the IPM root.
                            if (!SolvaTraContext.Is2003())
                            {
                                try
                                {
                                    // Since 2007, try app folder in root
                                    using (ComReleaser<RDOFolder> dataRootv = ComReleaser.Create<RDOFolder>(defaultStore.ComObject.RootFolder))
                                    using (ComReleaser<RDOFolders> rootFolders = ComReleaser.Create<RDOFolders>(dataRootv.ComObject.Folders))
                                    {

                                        LOGGER.Debug("Try to find existing app folder...");
                                        appFolder = (RDOFolder2)rootFolders.ComObject["Minevio Super Search"];
                                        if (appFolder == null)
                                        {
                                            LOGGER.Info("Create app folder in root...");
                                            appFolder = (RDOFolder2)rootFolders.ComObject.Add("Minevio Super Search", Type.Missing);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The error is logged and swallowed; appFolder stays null, so
                                    // the IPM-root creation below runs instead.
                                    LOGGER.Warn("Failed to create app folder under root, try IPM root: " + ex.Message);
                                }
                            }
                            if (appFolder == null)
                            {
                                LOGGER.Info("Create app folder in IPM root...");
                                appFolder = (RDOFolder2)ipmRootFolders.ComObject.Add("Minevio Super Search", Type.Missing);
                            }
                        }
                        // Written on every call, for a folder that was found as well as one just
                        // created, so an existing folder also gets the value 1.
                        MapiHelper.SetProperty(appFolder, 0x10F4000Bu, 1);
                    }
                }
                // The id is cached only after the property write and the release of the store
                // wrappers; the returned folder belongs to the caller to release.
                _appFolderEntryId = appFolder.EntryID;
                return (RDOFolder)appFolder;
            }
            catch (Exception ex)
            {
                throw new Exception("Failed to create application folder", ex);
            }
        }
    }
}
