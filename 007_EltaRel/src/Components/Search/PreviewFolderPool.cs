/*
 * Keeps a pool of Outlook folders under the application's root folder, each set up with a fixed
 * table view, so callers can borrow one and hand it back for reuse. The pool stores only entry ids
 * with an in-use flag. AcquireFolder reopens a free folder or, when none is free, finds or creates
 * the next numbered one through GetNewPreviewFolder. ReleaseFolder marks it free again and
 * releases the COM object. Each folder is meant to be released with ReleaseFolder after
 * AcquireFolder, since nothing else clears its flag. A new folder gets its view from
 * SetSearchFolderSearchView, which builds or overwrites the view through GetSearchView.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SolvatraRedLib;
using SolvaTra.Common;
using SolvaTra.Common.Context;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Outlook.Common.Mapi;

namespace EltaRel.Components.Search
{
    internal class PreviewFolderPool
    {
        /// <summary>
        /// Key of the view in each folder's Views collection; the viewname element inside
        /// SearchViewXml is separate and is not used for lookup.
        /// </summary>
        public const string SearchViewName = "MinevioSuperSearchView";

        /// <summary>
        /// Table layout written over the named view: a fixed set of columns, sorted by received
        /// date descending, preview pane visible with mark-as-read off, and autogroup set to 0,
        /// which the 2003 branch below checks for.
        /// </summary>
        private const string SearchViewXml =
            "<?xml version=\"1.0\"?>" +
            "<view type=\"table\">" +
            " <viewname>SuperPoweredSearchView</viewname>" +
            " <viewstyle>table-layout:fixed;width:100%;font-family:Tahoma;font-style:normal;font-weight:normal;font-size:8pt;color:Black;font-charset:0</viewstyle>" +
            " <viewtime>215708902</viewtime>" +
            " <linecolor>8421504</linecolor>" +
            " <linestyle>3</linestyle>" +
            " <usequickflags>1</usequickflags>" +
            " <collapsestate></collapsestate>" +
            " <rowstyle>background-color:#FFFFFF</rowstyle>" +
            " <headerstyle>background-color:#D3D3D3</headerstyle>" +
            " <previewstyle>color:Blue</previewstyle>" +
            " <arrangement>" +
            "  <autogroup>0</autogroup>" +
            "  <collapseclient></collapseclient>" +
            " </arrangement>" +
            " <column>" +
            "  <name>HREF</name>" +
            "  <prop>DAV:href</prop>" +
            "  <checkbox>1</checkbox>" +
            " </column>" +
            " <column>" +
            "  <heading>Importance</heading>" +
            "  <prop>urn:schemas:httpmail:importance</prop>" +
            "  <type>i4</type>" +
            "  <bitmap>1</bitmap>" +
            "  <width>10</width>" +
            "  <style>padding-left:3px;;text-align:center</style>" +
            " </column>" +
            " <column>" +
            "  <heading>Icon</heading>" +
            "  <prop>http://schemas.microsoft.com/mapi/proptag/0x0fff0102</prop>" +
            "  <bitmap>1</bitmap>" +
            "  <width>18</width>" +
            "  <style>padding-left:3px;;text-align:center</style>" +
            " </column>" +
            " <column>" +
            "  <heading>Flag Status</heading>" +
            "  <prop>http://schemas.microsoft.com/mapi/proptag/0x10900003</prop>" +
            "  <type>i4</type>" +
            "  <bitmap>1</bitmap>" +
            "  <width>18</width>" +
            "  <style>padding-left:3px;;text-align:center</style>" +
            " </column>" +
            " <column>" +
            "  <format>boolicon</format>" +
            "  <heading>Attachment</heading>" +
            "  <prop>urn:schemas:httpmail:hasattachment</prop>" +
            "  <type>boolean</type>" +
            "  <bitmap>1</bitmap>" +
            "  <width>10</width>" +
            "  <style>padding-left:3px;;text-align:center</style>" +
            "  <displayformat>3</displayformat>" +
            " </column>" +
            " <column>" +
            "  <heading>From</heading>" +
            "  <prop>urn:schemas:httpmail:fromname</prop>" +
            "  <type>string</type>" +
            "  <width>43</width>" +
            "  <style>padding-left:3px;;text-align:left</style>" +
            "  <displayformat>1</displayformat>" +
            " </column>" +
            " <column>" +
            "  <heading>Subject</heading>" +
            "  <prop>urn:schemas:httpmail:subject</prop>" +
            "  <type>string</type>" +
            "  <width>203</width>" +
            "  <style>padding-left:3px;;text-align:left</style>" +
            " </column>" +
            " <column>" +
            "  <heading>Received</heading>" +
            "  <prop>urn:schemas:httpmail:datereceived</prop>" +
            "  <type>datetime</type>" +
            "  <width>51</width>" +
            "  <style>padding-left:3px;;text-align:left</style>" +
            "  <format>M/d/yyyy||h:mm tt</format>" +
            "  <displayformat>2</displayformat>" +
            " </column>" +
            " <column>" +
            "  <heading>Size</heading>" +
            "  <prop>http://schemas.microsoft.com/mapi/id/{00020328-0000-0000-C000-000000000046}/8ff00003</prop>" +
            "  <type>i4</type>" +
            "  <width>25</width>" +
            "  <style>padding-left:3px;;text-align:left</style>" +
            "  <displayformat>3</displayformat>" +
            " </column>" +
            " <orderby>" +
            "  <order>" +
            "   <heading>Received</heading>" +
            "   <prop>urn:schemas:httpmail:datereceived</prop>" +
            "   <type>datetime</type>" +
            "   <sort>desc</sort>" +
            "  </order>" +
            " </orderby>" +
            " <groupbydefault>2</groupbydefault>" +
            " <previewpane>" +
            "  <visible>1</visible>" +
            "  <markasread>0</markasread>" +
            " </previewpane>" +
            "</view>";

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Maps folder entry id to its in-use flag, true while acquired and false once released;
        /// its Count also numbers new folder names.
        /// </summary>
        private readonly Dictionary<string, bool> _foldersIds = new Dictionary<string, bool>();

        public RDOFolder2 AcquireFolder()
        {
            RDOFolder2 folder;

            // FirstOrDefault gives null both when the pool is empty and when every entry is in
            // use, and either case creates another folder.
            var usedFolderId = _foldersIds.Where(pair => pair.Value == false).Select(pair => pair.Key).FirstOrDefault();
            if (usedFolderId == null)
            {
                folder = GetNewPreviewFolder();
                usedFolderId = folder.EntryID;
            }
            else
            {
                // Only the entry id is kept, so a free folder is opened again from the MAPI
                // session on every acquire.
                folder = (RDOFolder2) MapiHelper.MapiSession.GetFolderFromID(usedFolderId);
            }

            // The indexer adds the id of a newly created folder and flips an existing one to in
            // use.
            _foldersIds[usedFolderId] = true;

            return folder;
        }

        public void ReleaseFolder(RDOFolder2 folder)
        {
            var folderId = folder.EntryID;
            // An id not yet in the pool is added here as free, so a folder released without being
            // acquired joins the pool.
            _foldersIds[folderId] = false;
            ComReleaser.Release(folder, false);
        }

        private RDOFolder2 GetNewPreviewFolder()
        {
            // The name suffix comes from the pool size. An empty pool gives the base name, and a
            // pool of two entries gives the base name followed by " [2]".
            var count = _foldersIds.Count;
            var folderName = count == 0 ? "Minevio Super Search" : string.Format("{0} [{1}]", "Minevio Super Search", count);
            var folder = default(RDOFolder2);
            using (var appFolder = OutlookContext.Context.AppFolderHandler.GetRdoAppFolder())
            {
                using (var folders = ComReleaser.Create(appFolder.ComObject.Folders))
                {
                    // A folder with that name left over in the root folder is returned as it is,
                    // with no view applied again.
                    folder = (RDOFolder2)folders.ComObject.Item[folderName];
                    if (folder == null)
                    {
                        try
                        {
                            _log.InfoFormat("Create search folder [{0}] in under root search folder...", folderName);
                            // If Add throws, the catch below only logs, and the method returns
                            // null. If the view step fails after Add, the new folder is still
                            // returned.
                            folder = (RDOFolder2)folders.ComObject.Add(folderName);

                            var folderEntryId = folder.EntryID;
                            // The view is set through the Outlook object model, so the new folder
                            // is opened again by entry id as an IMAPIFolder.
                            using (var mapiFolder = OutlookHelper.GetFolderByEntryId(folderEntryId))
                            {
                                if (mapiFolder.HasComObject)
                                {
                                    SetSearchFolderSearchView(mapiFolder.ComObject);
                                }
                                else
                                {
                                    _log.WarnFormat("Failed to apply view on preview folder [{0}] [{1}]", folderName, folderEntryId);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            _log.ErrorFormatEx("Failed to create search folder [{0}]", ex, folderName);
                        }
                    }
                    else
                    {
                        _log.DebugFormat("Found existing search preview folder [{0}]", folder.FolderPath);
                    }
                }
            }

            return folder;
        }

        /// <summary>
        /// Exceptions are logged and swallowed, so folder creation goes on even when the view
        /// cannot be set. trace.Successful is set only when the whole block finishes.
        /// </summary>
        private static void SetSearchFolderSearchView(IMAPIFolder searchFolder)
        {
            using (NDC.Push("SetView"))
            using (var trace = new ODC("SetSearchFolderSearchView"))
            {
                _log.Debug("Set search folder search view...");
                try
                {
                    _log.Debug("Get search view in folder...");
                    using (var userView = GetSearchView(searchFolder))
                    {
                        if (userView.HasComObject)
                        {
                            _log.Debug("Apply view...");
                            userView.ComObject.Apply();

                            // For Outlook 2003 the stored XML is read back. If it lacks autogroup
                            // 0, every autogroup 1 is replaced with 0 and the XML is written
                            // again. XML containing neither value is written back unchanged.
                            if (SolvaTraContext.Is2003())
                            {
                                var s = userView.ComObject.XML;
                                if (!s.Contains("<autogroup>0</autogroup>"))
                                {
                                    _log.Info("Found invalid view xml, fix it...");
                                    userView.ComObject.XML = s.Replace("<autogroup>1</autogroup>", "<autogroup>0</autogroup>");
                                }
                            }
                        }

                        // Runs even when no view object was obtained, limiting the folder to
                        // custom views either way.
                        searchFolder.FailSafeSetProperty("CustomViewsOnly", true);
                        trace.Successful = true;
                    }
                }
                catch (Exception ex)
                {
                    _log.Error("Exception in setting search folder search view: " + ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Looks the view up by name or adds it as a table view saved for this folder and all
        /// users. The XML is always overwritten and saved, so an existing view is reset to
        /// SearchViewXml.
        /// </summary>
        private static ComReleaser<IView> GetSearchView(IMAPIFolder folder)
        {
            IView searchView = null;

            using (var views = ComReleaser.Create(folder.Views))
            {
                if (views.HasComObject)
                {
                    searchView = views.ComObject[SearchViewName] ??
                                 views.ComObject.Add(SearchViewName, OlViewType.olTableView, OlViewSaveOption.olViewSaveOptionThisFolderEveryone);
                    searchView.XML = SearchViewXml;
                    searchView.Save();
                }
            }

            // When the Views collection has no COM object, this wraps null. The caller checks
            // HasComObject and owns the returned wrapper.
            return ComReleaser.Create(searchView);
        }
    }
}
