/*
 * Keeps the Outlook add-in's per-user settings in one XML file under the app data folder: store
 * ids with sizes, pane sizes, two flags, one last used project per network, and view settings.
 * Every getter and setter first calls LoadFromFileIfNecessary, which re-reads the whole file only
 * while the up-to-date flag is clear. A FileSystemWatcher clears that flag when the file is
 * created or written, so edits from outside are picked up on the next access. Setters do nothing
 * unless the value changes; otherwise they reload, assign, and rewrite the whole file from every
 * field. Load and save errors are logged and not rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.IO;
using System.Globalization;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Context;
using SolvaTra.Common.Objects.Producteev;
namespace SolvaTra.Outlook.Common
{
    public sealed class OutlookCache : IDisposable
    {
        private static readonly ILog s_logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Same folder and file name that the watcher created in the constructor observes, so saves
        /// made through this path raise its events.
        /// </summary>
        private static readonly string s_cacheFilePath = Path.Combine(CommonUtils.AppDataPath, "OutlookCache.xml");
        private FileSystemWatcher m_watcher;
        /// <summary>
        /// Starts false, so the first access loads the file. It is set only after a full load and
        /// cleared by the watcher handler.
        /// </summary>
        private bool m_cacheDataUptoDate;

        /// <summary>
        /// Null until the file is loaded or the setter runs; the StoresData getter returns an empty
        /// array in place of null.
        /// </summary>
        private CachedStoreData[] m_storesData;
        private int m_fullSocialPaneWidth;
        private int m_fullSocialSplitterDistance;
        private bool m_streamsFilterUnread;
        private bool m_openTaskInNewWindow;
        /// <summary>
        /// Holds at most one project per network id when it is filled through
        /// SetNetworkLastUsedProject. It is readonly, so a load clears and refills this same list.
        /// </summary>
        private readonly List<ProducteevProject> m_lastUsedProjects;
        /// <summary>
        /// Stays null when the file has no ProducteevViewData element; the setter then treats any
        /// new value as a change.
        /// </summary>
        private CachedProducteevViewData m_producteevViewData;

        #region Constructor / Destructor
        public OutlookCache()
        {
            m_lastUsedProjects = new List<ProducteevProject>();
            m_watcher = new FileSystemWatcher(CommonUtils.AppDataPath, "OutlookCache.xml");
            // FileName reports the file appearing, for example through creation or rename.
            // LastWrite reports its content being rewritten, including by SaveToFile.
            m_watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.LastWrite;
            m_watcher.Created += ConfigurationFile_Changed;
            m_watcher.Changed += ConfigurationFile_Changed;
            m_watcher.EnableRaisingEvents = true;
        }
        #endregion Constructor / Destructor

        #region Private Methods
        /// <summary>
        /// Parses with the invariant culture. For example Size="1048576" gives 1048576, while a
        /// missing attribute or a value like "abc" gives 0.
        /// </summary>
        private static long ReadStoreFileSize(XElement storeIdElement)
        {
            long fileSize;
            return long.TryParse(storeIdElement.GetAttributeValueOrNull("Size"), NumberStyles.Integer, CultureInfo.InvariantCulture, out fileSize) ? fileSize : 0;
        }

        /// <summary>
        /// Loads every field from the file in one pass and returns at once while the cached data is
        /// current.
        /// </summary>
        private void LoadFromFileIfNecessary()
        {
            if (m_cacheDataUptoDate)
                return;

            using (var odc = new ODC("LoadOutlookCache"))
            {
                try
                {
                    // If the file does not exist, the fields keep their current values and the
                    // flag stays false, so each later access checks for the file again.
                    if (File.Exists(s_cacheFilePath))
                    {
                        XDocument doc = XDocument.Load(s_cacheFilePath);

                        List<CachedStoreData> storesData = new List<CachedStoreData>();
                        XElement storesIdsElement = doc.Root.GetElementOrNull("StoresIds");
                        if (storesIdsElement != null)
                            foreach (var storeIdElement in storesIdsElement.GetElementsOrEmpty("StoreId"))
                                storesData.Add(new CachedStoreData(storeIdElement.Value, ReadStoreFileSize(storeIdElement)));
                        m_storesData = storesData.ToArray();

                        // Booleans are stored as integers, and only 1 counts as true, so a stored
                        // 2 reads as false. A missing OpenTaskInNewWindow element defaults to 1,
                        // which is true; the other three values default to 0.
                        m_fullSocialPaneWidth = doc.Root.GetElementIntVal("FullSocialPaneWidth", 0);
                        m_fullSocialSplitterDistance = doc.Root.GetElementIntVal("FullSocialSplitterDistance", 0);
                        m_streamsFilterUnread = doc.Root.GetElementIntVal("StreamsFilterUnread", 0) == 1;
                        m_openTaskInNewWindow = doc.Root.GetElementIntVal("OpenTaskInNewWindow", 1) == 1;

                        // Cleared first so that a reload replaces the list instead of appending to
                        // it. A Project element missing any of its three attributes is skipped.
                        m_lastUsedProjects.Clear();
                        var lastUsedProjectsElement = doc.Root.GetElementOrNull("LastUsedProjects");
                        if (lastUsedProjectsElement != null)
                            foreach (var prjCache in lastUsedProjectsElement.GetElementsOrEmpty("Project"))
                            {
                                string prjId = prjCache.GetAttributeValueOrNull("id");
                                string prjName = prjCache.GetAttributeValueOrNull("name");
                                string prjNetworkId = prjCache.GetAttributeValueOrNull("networkId");
                                if (prjId != null && prjName != null && prjNetworkId != null)
                                    m_lastUsedProjects.Add(new ProducteevProject(prjId, prjName, prjNetworkId));
                            }

                        // If this element is absent, m_producteevViewData keeps whatever value it
                        // already had instead of being reset to null.
                        var viewDataElement = doc.Root.GetElementOrNull("ProducteevViewData");
                        if (viewDataElement != null)
                        {
                            m_producteevViewData = new CachedProducteevViewData(
                                viewDataElement.GetAttributeEnumVal<ProducteevViewAlias>("Alias"),
                                viewDataElement.GetAttributeEnumVal<ProducteevViewSort>("Sort"),
                                viewDataElement.GetAttributeEnumVal<ProducteevViewSortOrder>("SortOrder"));
                        }

                        // Reached only after every field has been read. If an exception occurs
                        // earlier, the fields assigned before it keep their new values, but the
                        // flag stays false.
                        m_cacheDataUptoDate = true;
                        odc.Successful = true;
                    }
                }
                catch (Exception ex)
                {
                    s_logger.Error("Exception in load persistent cache", ex);
                }
            }
        }

        /// <summary>
        /// Builds the complete document from the in-memory fields. The store and project sections
        /// are left out when empty, and the view data when null; the four scalar values are always
        /// written.
        /// </summary>
        private void SaveToFile()
        {
            using (var odc = new ODC("SaveOutlookCache"))
            {
                try
                {
                    XElement rootElement = new XElement("Cache");
                    if (!m_storesData.IsNullOrEmpty())
                    {
                        XElement storesIdsElement = new XElement("StoresIds");
                        foreach (var storeData in m_storesData)
                        {
                            XElement storeIdElement = new XElement("StoreId", storeData.StoreId);
                            // Written as an attribute so that ReadStoreFileSize can read it back;
                            // the store id itself is the element text.
                            storeIdElement.SetAttributeValue("Size", storeData.FileSize);
                            storesIdsElement.Add(storeIdElement);
                        }
                        rootElement.Add(storesIdsElement);
                    }

                    rootElement.Add(new XElement("FullSocialPaneWidth", m_fullSocialPaneWidth));
                    rootElement.Add(new XElement("FullSocialSplitterDistance", m_fullSocialSplitterDistance));
                    rootElement.Add(new XElement("StreamsFilterUnread", m_streamsFilterUnread ? 1 : 0));
                    rootElement.Add(new XElement("OpenTaskInNewWindow", m_openTaskInNewWindow ? 1 : 0));

                    if (!m_lastUsedProjects.IsNullOrEmpty())
                    {
                        XElement xprjs = new XElement("LastUsedProjects");
                        foreach (var prj in m_lastUsedProjects)
                        {
                            var xprj = new XElement("Project",
                                new XAttribute("id", prj.Id),
                                new XAttribute("name", prj.Name),
                                new XAttribute("networkId", prj.NetworkId));
                            xprjs.Add(xprj);
                        }
                        rootElement.Add(xprjs);
                    }

                    if (m_producteevViewData != null)
                    {
                        // Enum values are written as their integer values.
                        XElement viewDataElement = new XElement("ProducteevViewData",
                                new XAttribute("Alias", (int)m_producteevViewData.Alias),
                                new XAttribute("Sort", (int)m_producteevViewData.Sort),
                                new XAttribute("SortOrder", (int)m_producteevViewData.SortOrder));
                        rootElement.Add(viewDataElement);
                    }

                    // Overwrites the file. The write raises a watcher event that clears the
                    // up-to-date flag, so the next access reloads what was just saved.
                    rootElement.Save(s_cacheFilePath);
                    odc.Successful = true;
                }
                catch (Exception ex)
                {
                    s_logger.Error("Exception in save cache", ex);
                }
            }
        }

        /// <summary>
        /// Only marks the data stale. The actual reload happens lazily, on the next property
        /// access, on the caller's thread.
        /// </summary>
        private void ConfigurationFile_Changed(Object sender, FileSystemEventArgs e)
        {
            m_cacheDataUptoDate = false;
        }
        #endregion Private Methods

        #region Interface Implementation
        public CachedStoreData[] StoresData
        {
            get
            {
                LoadFromFileIfNecessary();
                return m_storesData ?? new CachedStoreData[0];
            }
            set
            {
                // Compares array references, so assigning a new array with the same contents still
                // saves. Mutating the current array and assigning it again does not.
                if (m_storesData != value)
                {
                    // Reloading before assigning picks up external changes to the other fields
                    // first. Without it, SaveToFile would write their stale in-memory values over
                    // those changes.
                    LoadFromFileIfNecessary();
                    m_storesData = value;
                    SaveToFile();
                }
            }
        }

        public int FullSocialPaneWidth
        {
            get
            {
                LoadFromFileIfNecessary();
                return m_fullSocialPaneWidth;
            }
            set
            {
                // Same compare, reload, assign and save sequence as StoresData, applied to a plain
                // int.
                if (m_fullSocialPaneWidth != value)
                {
                    LoadFromFileIfNecessary();
                    m_fullSocialPaneWidth = value;
                    SaveToFile();
                }
            }
        }

        public int FullSocialSplitterDistance
        {
            get
            {
                LoadFromFileIfNecessary();
                return m_fullSocialSplitterDistance;
            }
            set
            {
                if (m_fullSocialSplitterDistance != value)
                {
                    LoadFromFileIfNecessary();
                    m_fullSocialSplitterDistance = value;
                    SaveToFile();
                }
            }
        }

        public bool StreamsFilterUnread
        {
            get
            {
                LoadFromFileIfNecessary();
                return m_streamsFilterUnread;
            }
            set
            {
                if (m_streamsFilterUnread != value)
                {
                    LoadFromFileIfNecessary();
                    m_streamsFilterUnread = value;
                    SaveToFile();
                }
            }
        }

        public bool OpenTaskInNewWindow
        {
            get
            {
                LoadFromFileIfNecessary();
                return m_openTaskInNewWindow;
            }
            set
            {
                if (m_openTaskInNewWindow != value)
                {
                    LoadFromFileIfNecessary();
                    m_openTaskInNewWindow = value;
                    SaveToFile();
                }
            }
        }

        public CachedProducteevViewData ProducteevViewData
        {
            get
            {
                LoadFromFileIfNecessary();
                return m_producteevViewData;
            }
            set
            {
                // Uses the value equality of CachedProducteevViewData, so an equal but distinct
                // instance does not trigger a save. Assigning null over a non-null value does
                // save, and the element is then left out of the file.
                if (m_producteevViewData == null || !m_producteevViewData.Equals(value))
                {
                    LoadFromFileIfNecessary();
                    m_producteevViewData = value;
                    SaveToFile();
                }
            }
        }

        /// <summary>
        /// Returns the project stored for this network by exact string match. Only when none is
        /// stored and fallback is requested does it use the global cache's last used project, and
        /// only if that project belongs to the same network; otherwise it returns null.
        /// </summary>
        public ProducteevProject GetNetworkLastUsedProject(string networkId, bool fallbackWithLastUsedProject = false)
        {
            LoadFromFileIfNecessary();
            var prj = m_lastUsedProjects.FirstOrDefault(prj_ => prj_.NetworkId == networkId);
            if (prj == null && fallbackWithLastUsedProject)
            {
                ProducteevProject lastUsedPrj = SolvaTraContext.Context.GlobalCache.LastUsedProject;
                if (lastUsedPrj != null && lastUsedPrj.NetworkId == networkId)
                    prj = lastUsedPrj;
            }
            return prj;
        }

        public void SetNetworkLastUsedProject(ProducteevProject project, bool setGlobalLastUsedProject = false)
        {
            // A null project is ignored: nothing changes and nothing is saved.
            if (project != null)
            {
                LoadFromFileIfNecessary();
                // Calls the lookup without fallback, so only the local list is searched. It
                // removes matches one at a time until none remain, which also clears duplicates
                // for the same network that were loaded from the file.
                for (var foundPrj = GetNetworkLastUsedProject(project.NetworkId); foundPrj != null; foundPrj = GetNetworkLastUsedProject(project.NetworkId))
                {
                    m_lastUsedProjects.Remove(foundPrj);
                }

                // Appended at the end, so the saved order follows the order in which networks were
                // last set.
                m_lastUsedProjects.Add(project);

                // The global cache is updated before the file is saved.
                if (setGlobalLastUsedProject)
                    SolvaTraContext.Context.GlobalCache.LastUsedProject = project;

                SaveToFile();
            }
        }

        /// <summary>
        /// Detaches the handler and disposes the watcher. The properties still work afterwards, but
        /// changes to the file no longer clear the up-to-date flag.
        /// </summary>
        public void Dispose()
        {
            m_watcher.Created -= ConfigurationFile_Changed;
            m_watcher.Changed -= ConfigurationFile_Changed;
            m_watcher.SafeDispose(true);
            m_watcher = null;
        }

        #endregion Interface Implementation
    }

    /// <summary>
    /// Immutable pair of a store id and a file size, read from and written to the StoresIds
    /// section. The constructor checks the id with ArgChecker before storing it.
    /// </summary>
    public sealed class CachedStoreData
    {
        public string StoreId { get; private set; }
        public long FileSize { get; private set; }

        public CachedStoreData(string storeId, long fileSize)
        {
            ArgChecker.AssertArgNotNullOrEmpty(storeId, "storeId");
            StoreId = storeId;
            FileSize = fileSize;
        }
    }

    /// <summary>
    /// Immutable view settings compared by the values of their three enum properties, which lets
    /// the ProducteevViewData setter skip rewriting the file when nothing changed.
    /// </summary>
    public sealed class CachedProducteevViewData
    {
        public ProducteevViewAlias Alias { get; private set; }
        public ProducteevViewSort Sort { get; private set; }
        public ProducteevViewSortOrder SortOrder { get; private set; }

        public CachedProducteevViewData(ProducteevViewAlias alias, ProducteevViewSort sort, ProducteevViewSortOrder sortOrder)
        {
            Alias = alias;
            Sort = sort;
            SortOrder = sortOrder;
        }

        #region Identity
        private bool IsEqualTo(CachedProducteevViewData dataToCompare)
        {
            // Value-type fields...
            return (Alias == dataToCompare.Alias && Sort == dataToCompare.Sort && SortOrder == dataToCompare.SortOrder);
        }
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;

            // Requires the exact runtime type, so the cast below cannot fail.
            if (obj.GetType() != typeof(CachedProducteevViewData))
                return false;

            return IsEqualTo((CachedProducteevViewData)obj);
        }
        public override int GetHashCode()
        {
            unchecked
            {
                // Value-type fields...
                int result = (int)this.Alias;
                // Multiply-xor combination; unchecked lets the multiplication wrap around on
                // overflow. For example, Alias=1, Sort=2, SortOrder=0 gives 1*397^2 = 399, then
                // 399*397^0 = 158403.
                result = (result * 397) ^ (int)this.Sort;
                result = (result * 397) ^ (int)this.SortOrder;

                return result;
            }
        }
        #endregion Identity
    }
}
