/*
 * Classifies an Outlook folder into an OutlookFolderIdentity, mainly from its backslash-separated
 * path and, as a last resort, from the folder object's default item type. The static constructor
 * runs once and builds two shared tables. The first maps special-folder ids to their known display
 * names, loaded from embedded XML resources. The second holds the ignored path prefixes from the
 * IgnoredFolders setting. Identify runs a fixed sequence of checks against these tables, and the
 * first match decides the result. IsSpecialFolderFolder does every name lookup against the loaded
 * names, so an id missing from the resources never matches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Linq;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common.Entities;
using SolvaTra.Outlook.Common.Interop;
using SolvatraRedLib;

namespace SolvaTra.Outlook.Common
{
    /// Description: provides way to identify folder by name
    public static class OutlookFolderIdentifier
    {
        private static readonly ILog _log;

        /// <summary>
        /// include all official(skipping *) ignored folders to prevent going via Identify[possibly changing to Public folder]
        /// </summary>
        private static readonly Dictionary<string, HashSet<string>> _folderNames;
        /// <summary>
        /// Each entry is one ignored path already split on backslashes, with a trailing backslash
        /// removed. A "*" segment matches any single segment.
        /// </summary>
        private static readonly List<string[]> _ignoredRoots;
        /// <summary>
        /// Length of the shortest ignored path. It stays int.MaxValue when none are configured,
        /// which makes Identify skip the ignored-root scan entirely.
        /// </summary>
        private static int _minIgnorListPath;

        /// <summary>
        /// Keys and names in _folderNames compare case-insensitively, so "inbox" and "Inbox" share
        /// one entry. In this class, the ignored-folder setting is read only here, so it is taken
        /// once per type initialisation.
        /// </summary>
        static OutlookFolderIdentifier()
        {
            _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
            _folderNames = new Dictionary<string, HashSet<string>>(StringComparer.InvariantCultureIgnoreCase);
            _ignoredRoots = new List<string[]>();
            _minIgnorListPath = int.MaxValue;

            // Successful is set only after loading finishes, so it stays unset if something
            // outside the per-resource catch throws first.
            using (var odc = new ODC("OutlookFolderIdentifier", 10))
            {
                InitIgnoredFolders(CommonUtils.IgnoredFolders);
                var thisAssembly = Assembly.GetExecutingAssembly();
                // Only resource names that contain ".FolderNames." and end in ".xml" are read.
                // Their names from all matching resources are merged into the same id sets.
                foreach (var resourceName in thisAssembly.GetManifestResourceNames().Where(r => !r.IsNullOrEmpty() && r.Contains(".FolderNames.") && r.EndsWith(".xml")).ToList())
                {
                    try
                    {
                        using (var stream = thisAssembly.GetManifestResourceStream(resourceName))
                        using (var reader = new XmlTextReader(stream))
                        {
                            // ReSharper disable PossibleNullReferenceException
                            var elements = XDocument.Load(reader).Element("Translation");
                            // A resource whose root element is not Translation adds nothing and
                            // logs nothing.
                            if (elements != null)
                            {
                                foreach (var folder in elements.Elements("Folder"))
                                {
                                    // A Folder element lacking an id or name attribute throws
                                    // here. The catch below then drops the rest of that resource,
                                    // but names it already added stay.
                                    var name = folder.Attribute("id").Value;
                                    HashSet<string> folderNames;
                                    if (!_folderNames.TryGetValue(name, out folderNames))
                                    {
                                        folderNames = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
                                        _folderNames.Add(name, folderNames);
                                    }

                                    // ReSharper restore PossibleNullReferenceException
                                    folderNames.Add(folder.Attribute("name").Value);
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A failing resource is logged and skipped so the other resources still
                        // load.
                        _log.ErrorFormatEx("Failed to load folder names from resource {0}", e, resourceName);
                    }
                }

                odc.Successful = true;
            }
        }

        /// <summary>
        /// logic based on GetPIDForFolder
        /// </summary>
        /// <param name="folderPath">ex. \\Mailbox - User\Calendar or \\Mailbox - User\Calendar\InternetCalendars\Test</param>
        /// <param name="folder"></param>
        /// <returns></returns>
        public static OutlookFolderIdentity Identify(string folderPath, object folder)
        {
            // These checks run before the try block, so anything they throw reaches the caller
            // instead of the RootFolders fallback.
            ArgChecker.AssertArgNotNullOrEmpty(folderPath, "folderPath");
            ArgChecker.AssertArgNotNull(folder, "folder");
            try
            {
                using (new ODC("IdentifyOutlookFolder", folderPath, true, 5))
                {
                    if (IsSpecialFolderFolder(folderPath, "ToDo")) // first level folder containing ToDo list in Outlook2007
                    {
                        return OutlookFolderIdentity.ToDo;
                    }

                    // For example, "\\Mailbox - User\Calendar\" becomes ["", "", "Mailbox - User",
                    // "Calendar"]. So split[2] is the store name and split[3] the first-level
                    // folder.
                    var split = folderPath.TrimEnd('\\').Split('\\');
                    // The scan is skipped when the path has fewer segments than the shortest
                    // ignored entry, since such a path cannot match any entry.
                    if (split.Length >= _minIgnorListPath)
                    {
                        foreach (var ignoredRoot in _ignoredRoots)
                        {
                            if (IsIgnoredRoot(ignoredRoot, split))
                            {
                                return OutlookFolderIdentity.Ignored;
                            }
                        }
                    }

                    // With a leading "\\", fewer than four segments means a path that names at
                    // most a store, with no folder under it.
                    if (split.Length < 4)// folders for which there is no MS translation, and we know it's possible to parse now
                    {
                        // For example, "\\Mailbox - User" splits into ["", "", "Mailbox - User"],
                        // whose split[1] is empty, so it yields IpmRoot. Only a path with a single
                        // leading segment before a backslash can reach the Minevio check.
                        if (split.Length > 1)
                        {
                            if (split[1].StartsWith("Minevio Super Search"))
                            {
                                return OutlookFolderIdentity.MinevioApplicationFolder;
                            }
                            // Case where the user has two mail boxes
                            return OutlookFolderIdentity.IpmRoot;
                        }

                        // A one-segment path, with no backslash at all, is matched by entry id
                        // against the application folder when that id is known. Otherwise it falls
                        // through to Calendar.
                        if (!OutlookContext.Context.AppFolderHandler.AppFolderEntryId.IsNullOrEmpty())
                        {
                            var mapiFolder = folder as IMAPIFolder;
                            if (mapiFolder != null)
                            {    
                                if (mapiFolder.EntryID == OutlookContext.Context.AppFolderHandler.AppFolderEntryId)
                                {
                                    return OutlookFolderIdentity.MinevioApplicationFolder;
                                }
                            }
                            else
                            {
                                var rdoFolder = folder as RDOFolder;
                                if (rdoFolder != null)
                                {
                                    if (rdoFolder.EntryID == OutlookContext.Context.AppFolderHandler.AppFolderEntryId)
                                    {
                                        return OutlookFolderIdentity.MinevioApplicationFolder;
                                    }
                                }
                            }
                        }

                        return OutlookFolderIdentity.Calendar;
                    }

                    // From here split has at least four entries, so indexes 2 and 3 are present.
                    if (split[2] == "Minevio Super Search" || split[3] == "Minevio Super Search")
                    {
                        return OutlookFolderIdentity.MinevioApplicationFolder;
                    }

                    // A store whose name is an InternetCalendars name, or any path whose
                    // first-level folder is a Calendar name at any depth, counts as a calendar.
                    if (IsSpecialFolderFolder(split[2], "InternetCalendars") ||
                        IsSpecialFolderFolder(split[3], "Calendar"))
                    {
                        return OutlookFolderIdentity.Calendar;
                    }

                    // Subfolders below Inbox or Deleted Items are reported as NotDefault. The
                    // top-level folders themselves are handled by the length-4 block.
                    if (split.Length > 4 && (IsSpecialFolderFolder(split[3], "Inbox") || IsSpecialFolderFolder(split[3], "DeletedItems")))
                    {
                        return OutlookFolderIdentity.NotDefault;
                    }

                    // These comparisons use exact, case-sensitive literals rather than the
                    // translated name sets.
                    if (split[3] == "Root - Mailbox")
                    {
                        return OutlookFolderIdentity.RootFolders;
                    }

                    // Any path under a SearchFolder name, at any depth, yields SearchFolders.
                    if (IsSpecialFolderFolder(split[3], "SearchFolder"))
                    {
                        return OutlookFolderIdentity.SearchFolders;
                    }

                    // SyncIssues is resolved by its second level. A sub-subfolder other than
                    // Conflicts, LocalFailures or ServerFailures falls through to the later
                    // checks.
                    if (IsSpecialFolderFolder(split[3], "SyncIssues"))
                    {
                        if (split.Length == 4)
                        {
                            return OutlookFolderIdentity.SyncIssues;
                        }

                        if (IsSpecialFolderFolder(split[4], "Conflicts"))
                        {
                            return OutlookFolderIdentity.Conflicts;
                        }

                        if (IsSpecialFolderFolder(split[4], "LocalFailures"))
                        {
                            return OutlookFolderIdentity.LocalFailures;
                        }

                        if (IsSpecialFolderFolder(split[4], "ServerFailures"))
                        {
                            return OutlookFolderIdentity.ServerFailures;
                        }
                    }

                    // Only exact first-level folders, such as "\\Mailbox - User\Drafts", map to
                    // default folder identities. Deeper paths skip this block.
                    if (split.Length == 4)
                    {
                        //take folder type from TRL files
                        if (IsSpecialFolderFolder(split[3], "Inbox"))
                        {
                            return OutlookFolderIdentity.Inbox;
                        }

                        if (IsSpecialFolderFolder(split[3], "Calendar"))
                        {
                            return OutlookFolderIdentity.Calendar;
                        }

                        if (IsSpecialFolderFolder(split[3], "Notes"))
                        {
                            return OutlookFolderIdentity.Notes;
                        }

                        if (IsSpecialFolderFolder(split[3], "RssSubscriptions"))
                        {
                            return OutlookFolderIdentity.RssSubscriptions;
                        }

                        if (IsSpecialFolderFolder(split[3], "Contacts"))
                        {
                            return OutlookFolderIdentity.Contacts;
                        }

                        if (IsSpecialFolderFolder(split[3], "Journal"))
                        {
                            return OutlookFolderIdentity.Journal;
                        }

                        if (IsSpecialFolderFolder(split[3], "Junk"))
                        {
                            return OutlookFolderIdentity.Junk;
                        }

                        if (IsSpecialFolderFolder(split[3], "Drafts"))
                        {
                            return OutlookFolderIdentity.Drafts;
                        }

                        if (IsSpecialFolderFolder(split[3], "SentMail"))
                        {
                            return OutlookFolderIdentity.SentMail;
                        }

                        if (IsSpecialFolderFolder(split[3], "DeletedItems"))
                        {
                            return OutlookFolderIdentity.DeletedItems;
                        }

                        if (IsSpecialFolderFolder(split[3], "Outbox"))
                        {
                            return OutlookFolderIdentity.Outbox;
                        }

                        if (IsSpecialFolderFolder(split[3], "SuggestedContacts"))
                        {
                            return OutlookFolderIdentity.SuggestedContacts;
                        }

                        if (IsSpecialFolderFolder(split[3], "Tasks"))
                        {
                            return OutlookFolderIdentity.Tasks;
                        }

                        if (IsSpecialFolderFolder(split[3], "SyncIssues"))
                        {
                            return OutlookFolderIdentity.SyncIssues;
                        }

                        if (IsSpecialFolderFolder(split[3], "QuickStepSettings"))
                        {
                            return OutlookFolderIdentity.QuickStepSettings;
                        }

                        // News Feed and Conversation Action Settings are matched by literal
                        // English names, not by the translation tables.
                        if (split[3] == "News Feed")
                        {
                            return OutlookFolderIdentity.NewsFeed;
                        }

                        if (split[3] == "Conversation Action Settings")
                        {
                            return OutlookFolderIdentity.ConversationActionSettings;
                        }
                    }

                    // This looks at the second level, for example "\\Mailbox -
                    // User\Root\Recoverable Items".
                    if (split.Length > 4 && split[4] == "Recoverable Items")
                    {
                        return OutlookFolderIdentity.RecoverableItems;
                    }

                    // last resort: assume default item type matching root type determines identity
                    var itemType = GetDefaultItemType(folder);
                    // GetDefaultItemType returns olMailItem for unrecognised folders, so those
                    // land in the default branch.
                    switch (itemType)
                    {
                        case OlItemType.olAppointmentItem:
                            return OutlookFolderIdentity.Calendar;
                        case OlItemType.olContactItem:
                            return OutlookFolderIdentity.Contacts;
                        case OlItemType.olTaskItem:
                            return OutlookFolderIdentity.Tasks;
                        case OlItemType.olJournalItem:
                            return OutlookFolderIdentity.Journal;
                        case OlItemType.olNoteItem:
                            return OutlookFolderIdentity.Notes;
                        // Mail, post and any other item types are treated as ordinary user
                        // folders.
                        default:
                            _log.DebugFormat("Not default folder identified [{0}]", folderPath);
                            return OutlookFolderIdentity.NotDefault;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure during classification is logged and reported as RootFolders instead
                // of being thrown.
                _log.WarnFormatEx("Failed to identify folder [{0}]", e, folderPath);
            }

            return OutlookFolderIdentity.RootFolders;
        }

        /// <summary>
        /// Null or empty input returns false without a table lookup.
        /// </summary>
        public static bool IsInternetCalendars(string name)
        {
            return !string.IsNullOrEmpty(name) && IsSpecialFolderFolder(name, "InternetCalendars");
        }

        /// <summary>
        /// The setting is a list of paths separated by "|||". For example, "\\*\Archive|||\\Public
        /// Folders" gives [["", "", "*", "Archive"], ["", "", "Public Folders"]], and
        /// _minIgnorListPath becomes 3.
        /// </summary>
        private static void InitIgnoredFolders(string ignoredFoldersSetting)
        {
            // The reset lets the state be rebuilt from scratch, leaving nothing from an earlier
            // call.
            _ignoredRoots.Clear();
            _minIgnorListPath = int.MaxValue;

            if (!ignoredFoldersSetting.IsNullOrEmpty())
            {
                foreach (var ignoredArgs in ignoredFoldersSetting.Split(new[] { "|||" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // Trimming here matches Identify's TrimEnd, so an entry typed with a trailing
                    // backslash aligns segment by segment with split paths.
                    _ignoredRoots.Add(ignoredArgs.Trim().TrimEnd('\\').Split('\\'));
                }

                if (_ignoredRoots.Count > 0)
                {
                    _minIgnorListPath = _ignoredRoots.Min(f => f.Length);
                }
            }
        }

        /// <summary>
        /// The check is true when folderName is one of the display names loaded for
        /// specialFolderId, ignoring case.
        /// </summary>
        private static bool IsSpecialFolderFolder(string folderName, string specialFolderId)
        {
            HashSet<string> folderNames;
            if (_folderNames.TryGetValue(specialFolderId, out folderNames))
            {
                return folderNames.Contains(folderName);
            }

            // This happens when no loaded resource defines the id. The warning is then logged on
            // every lookup of that id.
            _log.WarnFormat("Special folder id does not exists [{0}]", specialFolderId);
            return false;
        }

        /// <summary>
        /// This is a prefix match. The folder matches when each ignored segment equals the folder
        /// segment at the same position, ignoring case, or is "*". For example, ["", "", "*",
        /// "Archive"] matches "\\Mailbox - User\Archive\Old".
        /// </summary>
        private static bool IsIgnoredRoot(string[] ignoredRoot, string[] folder)
        {
            // A path shorter than the ignored entry cannot contain it as a prefix. This check also
            // keeps the indexing below inside the folder array.
            if (folder.Length < ignoredRoot.Length)
            {
                return false;
            }

            for (var position = 0; position < ignoredRoot.Length; position++)
            {
                if (!ignoredRoot[position].Equals(folder[position], StringComparison.InvariantCultureIgnoreCase) &&
                    ignoredRoot[position] != "*")
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Both the interop folder type and the RDO folder type are accepted. For the RDO type,
        /// DefaultItemType is checked against OlItemType before being cast.
        /// </summary>
        private static OlItemType GetDefaultItemType(object folder)
        {
            var mFolder = folder as IMAPIFolder;
            if (mFolder != null)
            {
                return mFolder.DefaultItemType;
            }

            var rdoFolder = folder as RDOFolder;
            if (rdoFolder != null)
            {
                var defaultItemType = rdoFolder.DefaultItemType;
                // A value that is not an OlItemType member falls through to olMailItem, which
                // Identify treats as NotDefault.
                if (Enum.IsDefined(typeof(OlItemType), defaultItemType))
                {
                    return (OlItemType)defaultItemType;
                }
            }

            // Objects of any other type, and undefined RDO values, end up here.
            return OlItemType.olMailItem;
        }
    }
}
