/*
 * Decides which Outlook stores and folders get indexed, and paces the indexing work.
 * GetIndexableFolders walks either every store in the session or only the default one. Each store
 * is filtered through IsIndexableStore, and for each accepted store CollectStoreFolders calls
 * GetStoreFolders, which walks the folder tree from a queue, counts items and wraps folders that
 * have items in FolderToIndex objects. Item totals and folder counts flow back through ref and out
 * parameters. A registry lookup of the profile's partial cached mode value decides whether online
 * folder copies are opened as well, and SlowIndexingSleeper sleeps longer the shorter the user has
 * been idle.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using SolvatraRedLib;
using SolvaTra.Common;
using SolvaTra.Common.Config;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Entities;
using SolvaTra.Outlook.Common.Mapi;
using SolvaTra.Outlook.Components.Indexing.Entities;
using Extensions = SolvaTra.Outlook.Common.Extensions;
using Thread = System.Threading.Thread;

namespace SolvaTra.Outlook.Components.Indexing
{
	internal static partial class IndexingUtils
	{
        /// <summary>
        /// GetConversationRootId cuts longer conversation indexes to this many characters, so all
        /// indexes sharing the same first 44 characters give the same root id.
        /// </summary>
        private const int MaxConversationIndexStringLength = 44;

        private static readonly ILog Log;

        // Folders indexing

        private static readonly HashSet<OutlookFolderIdentity> ExcludedFolders;
        /// <summary>
        /// Idle thresholds used by SlowIndexingSleeper, set in the static constructor to 30 s, 60 s
        /// and 3 min; an idle time of LongIdle or more means no sleep at all.
        /// </summary>
        private static readonly TimeSpan ShortIdle;
        private static readonly TimeSpan MediumIdle;
        private static readonly TimeSpan LongIdle;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetIndexingDbFilePath(string storeKey, IndexItemType type)
        {
            // Builds IndexingPath\storeKey\Idx_<type>.db, so each store gets one database file per
            // item type; for example, type Mail gives a file named Idx_Mail.db in that store's
            // folder.
            return Path.Combine(
                OutlookContext.IndexingPath,
                storeKey, String.Format("Idx_{0}.db", type));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsIgnoredFolder(OutlookFolderIdentity id)
        {
            return ExcludedFolders.Contains(id);
        }

        // Throttling

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int SlowIndexingSleeper(int processed, long elapsedMs)
        {
            // Only every fourth item (processed = 3, 7, 11…) may sleep, and only after more than
            // 40 ms of elapsed work. Returns the milliseconds slept so callers can account for it.
            if (processed % 4 == 3 && elapsedMs > 40)
            {
                // The shorter the idle time, the harder the throttle: under 30 s the sleep is
                // computed with ratio 3, under 60 s with ratio 1.5, and under 3 min it is a fixed
                // 20 ms; from 3 min on, the method falls through and returns 0.
                var idleTime = IdleWorkManager.GetCurrentIdleTime();
                if (idleTime < ShortIdle)
                {
                    // 30 sec idle
                    var sleepTime = CalculateSleep(processed, elapsedMs, 3);
                    Thread.Sleep(sleepTime);
                    return sleepTime;
                }

                if (idleTime < MediumIdle)
                {
                    // 60 sec idle
                    var sleepTime = CalculateSleep(processed, elapsedMs, 1.5);
                    Thread.Sleep(sleepTime);
                    return sleepTime;
                }

                if (idleTime < LongIdle)
                {
                    // 3 min idle
                    Thread.Sleep(20);
                    return 20;
                }
            }

            return 0;
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static List<Tuple<string, List<FolderToIndex>, bool>> GetIndexableFolders(RDOSession session, bool indexAllValidAccounts, out int totalItems)
        {
            using (NDC.Push("GetIndexableFolders"))
            using (var operation = new ODC("GetIndexableFolders"))
            {
                // statistics counts the folders added across all stores and is attached to the ODC
                // operation at the end, while totalItems sums their item counts.
                var statistics = 0;
                totalItems = 0;
                var result = new List<Tuple<string, List<FolderToIndex>, bool>>();
                using (var stores = ComReleaser.Create(session.Stores))
                {
                    if (indexAllValidAccounts)
                    {
                        // The Stores collection is 1-based, hence the loop from 1 to Count
                        // inclusive.
                        for (int index = 1; index <= stores.ComObject.Count; index++)
                        {
                            // A failure on one store is logged with its index and the loop moves
                            // on to the next store; a store that throws also skips the 20 ms pause
                            // below.
                            try
                            {
                                using (
                                    var store =
                                        ComReleaser.Create(stores.ComObject[index]))
                                {
                                    CollectStoreFolders(store.ComObject, result, ref totalItems, ref statistics);
                                }

                                Thread.Sleep(20);
                            }
                            catch (Exception ex)
                            {
                                Log.ErrorFormatEx(
                                    "Failed to collect indexable folder for store [Idx: {0}]", ex, index);
                            }
                        }
                    }
                    else
                    {
                        // Only the default store is scanned here; an exception on this path is not
                        // caught, so it reaches the caller before operation.Successful is set.
                        using (var defaultStore = ComReleaser.Create(stores.ComObject.DefaultStore))
                        {
                            CollectStoreFolders(defaultStore.ComObject, result, ref totalItems, ref statistics);
                        }
                    }
                }

                operation.AddOperationData(statistics);
                operation.Successful = true;

                // The default store is first in the list because CollectStoreFolders inserts it at
                // index 0; the others keep the order of the Stores collection.
                return result;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetConversationRootId(string conversationIndex)
        {
            // Null or empty input gives null. For example, a 60-character index returns its first
            // 44 characters, and a 30-character one comes back unchanged.
            if (!string.IsNullOrEmpty(conversationIndex))
            {
                if (conversationIndex.Length <= MaxConversationIndexStringLength)
                {
                    return conversationIndex;
                }
                return conversationIndex.Substring(0, MaxConversationIndexStringLength);
            }
            return null;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsIndexableStore(IRDOStore store)
        {
            // Checks run in this order: null, delegate Exchange mailboxes, public folders, stores
            // whose name marks internet calendars, and, only when the
            // DisableOnlineExchangeIndexing setting is true (default false), Exchange Online
            // stores.
            if (store == null)
            {
                return false;
            }

            if (store.StoreKind == TxStoreKind.skDelegateExchangeMailbox)
                return false;

            if (store.StoreKind == TxStoreKind.skPublicFolders)
                return false;

            if (OutlookFolderIdentifier.IsInternetCalendars(store.Name))
            {
                return false;
            }

            if (ConfigManager.IsSettingTrue(SettingName.DisableOnlineExchangeIndexing, false) &&
                store.IsExchangeOnlineStore())
            {
                return false;
            }

            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetPartialCachedModeMonths(IRDOStore store)
        {
            // Wraps the store's session in a ComReleaser so it is released after the lookup, then
            // delegates to the session overload with this store.
            using (var session = ComReleaser.Create(store.Session))
            {
                return GetPartialCachedModeMonths(session.ComObject, store);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int GetPartialCachedModeMonths(IRDOSession session, IRDOStore store = null)
        {
            try
            {
                // The registry is read only when the Outlook version string starts with "15", when
                // no store is given, or when the store is an Exchange mail store that is not
                // Exchange Online; otherwise the method returns -1 without reading.
                if (session.OutlookVersion.StartsWith("15") || store == null ||
                    (store.IsExchangeMailStore() && !store.IsExchangeOnlineStore()))
                {
                    string key =
                        $@"Software\Microsoft\Office\15.0\Outlook\Profiles\{session.ProfileName}\";
                    // A missing profile key gives null here, which leads to -1.
                    RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(key);
                    if (registryKey != null)
                    {
                        // Subkeys are tried in enumeration order, and the first one holding a
                        // non-empty value under the name read below decides the result; subkeys
                        // without it are skipped.
                        foreach (string subKeyName in registryKey.GetSubKeyNames())
                        {
                            RegistryKey registryKey2 = registryKey.OpenSubKey(subKeyName, RegistryKeyPermissionCheck.ReadWriteSubTree);
                            if (registryKey2 != null)
                            {
                                // If the value is not binary, the cast throws, and the catch turns
                                // that into -1.
                                byte[] array = (byte[])registryKey2.GetValue("00036649");
                                if (array != null && array.Length != 0)
                                {
                                    // One byte gives 0 to 255; GetStoreFolders treats only values
                                    // above 0 as a limit.
                                    return array[0];
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("Exception in get exchange cached mode time limit from registry", ex);
            }

            // -1 covers no value found, a skipped lookup and an error; callers test for > 0, so -1
            // and 0 both mean no limit.
            return -1;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsConnected(IRDOSession session)
        {
            try
            {
                // Reopens the default store's IPM root folder by its entry id with MAPI_NO_CACHE;
                // any exception along this chain makes the method return false.
                using (var stores = ComReleaser.Create(session.Stores))
                using (var store = ComReleaser.Create(stores.ComObject.DefaultStore))
                using (var rootFolder = ComReleaser.Create(store.ComObject.IPMRootFolder))
                using (var onlineRootFolder =
                    ComReleaser.Create(store.ComObject.GetFolderFromID(rootFolder.ComObject.EntryID,
                        MapiFolderFlags.MAPI_NO_CACHE)))
                {
                    return onlineRootFolder != null;
                }
            }
            catch
            {
            }

            return false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void CollectStoreFolders(RDOStore store, IList<Tuple<string, List<FolderToIndex>, bool>> result,
            ref int totalItems, ref int folderCount)
        {
			// A store that fails IsIndexableStore adds nothing to result and leaves both counters
			// untouched.
			if (IsIndexableStore(store))
            {
                string id = null;

                // id is read first so the error log can name the store if a later step throws; if
                // reading EntryID itself fails, the log shows null.
                try
                {
                    id = store.EntryID;
                    
					string storeKey =
						Extensions.GetStoreRecordKey(store);

					bool isExchange = Extensions.IsExchangeMailStore(store);

					var folders = GetStoreFolders(store, ref totalItems);
                    var mailStore = Tuple.Create(storeKey, folders, isExchange);
                    // The default store goes to the front of result, and other stores are appended
                    // in the order they arrive.
                    if (store.Default)
                    {
                        result.Insert(0, mailStore);
                    }
                    else
                    {
                        result.Add(mailStore);
                    }

                    // folderCount grows by the number of folders returned for this store, which
                    // only counts folders with items.
                    folderCount += folders.Count;
                }
                catch (Exception ex)
                {
                    Log.ErrorFormatEx("Failed to collect folders to index for store [{0}]", ex, id);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<FolderToIndex> GetStoreFolders(IRDOStore store, ref int totalItems)
        {
            using (var operation = new ODC("GetStoreFolders", store.Name))
            {
                // pendingFolders works as a FIFO list: each dequeued folder's subfolders are
                // queued at the end, so the tree is walked level by level.
                Queue<RDOFolder> pendingFolders = GetFoldersToScan(store);
                // With a limit above 0, each folder's item count is also read from a server copy
                // opened with MAPI_NO_CACHE.
                bool hasCachedModeLimit = GetPartialCachedModeMonths(store) > 0;

                var result = new List<FolderToIndex>();

                while (pendingFolders.Count > 0)
                {
                    using (ComReleaser<RDOFolder> folderReleaser = ComReleaser.Create(pendingFolders.Dequeue()))
                    {
                        try
                        {
                            var folder = folderReleaser.ComObject;

                            RDOFolder onlineFolder = null;
                            int itemsCount = 0;
                            string folderName = folder.Name;
                            Log.InfoFormat("Get store folders, handle [{0}]...", folderName);
                            if (hasCachedModeLimit)
                            {
                                try
                                {
                                    // If this fails, itemsCount stays 0, so the cached count wins
                                    // in the comparison below.
                                    onlineFolder = store.GetFolderFromID(folder.EntryID, MapiFolderFlags.MAPI_NO_CACHE);
                                    itemsCount = onlineFolder.GetItemsCount();
                                }
                                catch (Exception ex)
                                {
                                    Log.ErrorFormatEx("Failed to get online folder for partial inbox, handle only cached items [{0}]", ex, folderName);
                                }
                            }

                            int cachedCount = folder.GetItemsCount();

                            // The larger count decides which copy is indexed. For example, 500
                            // cached and 1200 online keeps the online folder and counts 1200,
                            // while 500 cached and 500 online releases the online folder and
                            // counts 500; ties go to the cached copy.
                            if (cachedCount >= itemsCount)
                            {
                                ComReleaser.Release(onlineFolder, false); // release online !
                                onlineFolder = null;

                                itemsCount = cachedCount;
                            }

                            // An empty folder is not added, but its subfolders are still queued
                            // below.
                            if (itemsCount > 0)
                            {
                                totalItems += itemsCount;
                                Log.InfoFormat("Add folder to index [{0}] [Online partial: {1}] [Count: {2}] [Cached count: {3}] [Total items: {4}]", folder, onlineFolder != null, itemsCount, cachedCount, totalItems);
                                // UnwrapComObject hands the folder over to the FolderToIndex so
                                // the using block does not release it. A folder with zero items is
                                // not unwrapped and gets released.
                                result.Add(new FolderToIndex(folder.EntryID, folderName,
                                    folderReleaser.UnwrapComObject(), onlineFolder, itemsCount));
                            }

                            using (ComReleaser<RDOFolders> subFolders =
                                ComReleaser.Create(folder.Folders))
                            {
                                // Each subfolder is queued as a bare COM object and gets its own
                                // ComReleaser only when it is dequeued.
                                for (int i = 1; i <= subFolders.ComObject.Count; i++)
                                {
                                    pendingFolders.Enqueue(subFolders.ComObject[i]);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // An error on one folder skips it, along with any of its subfolders
                            // not yet queued; the walk goes on with the rest of the queue.
                            Log.Warn("Exception in getting store folders", ex);
                        }
                    }
                }

                operation.Successful = true;

                return result;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int CalculateSleep(int processed, long elapsedMs, double ratio)
        {
            // The sleep is elapsedMs/processed × 4 × ratio, held between 20 and 500 ms. For example,
            // 1000 ms with 99 processed and ratio 3 gives 121 ms, and with 399 processed gives
            // 30 ms. processed is never 0 when called from ThrottleIndexing.
            return Clamp((int) ((double) elapsedMs / processed * 4 * ratio), 20, 500);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int Clamp(int val, int min, int max)
        {
            // For example, with min 20 and max 500, a value of 10 gives 20 and a value of 900
            // gives 500.
            if (val < min)
            {
                val = min;
            }
            else if (val > max)
            {
                val = max;
            }

            return val;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static IndexingUtils()
        {
            Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
            
            // Folder identities that are never indexed; IsIgnoredFolder tests against this set.
            ExcludedFolders = new HashSet<OutlookFolderIdentity>
            {
                OutlookFolderIdentity.RootFolders,
                OutlookFolderIdentity.SearchFolders,
                OutlookFolderIdentity.OnlineExchangeRootFolders,
                OutlookFolderIdentity.Ignored,
                OutlookFolderIdentity.ConversationActionSettings,
                OutlookFolderIdentity.QuickStepSettings,
                OutlookFolderIdentity.PublicFoldersAllPublicFolders,
                OutlookFolderIdentity.Outbox,
                OutlookFolderIdentity.Drafts,
                OutlookFolderIdentity.SyncIssues,
                OutlookFolderIdentity.Conflicts,
                OutlookFolderIdentity.LocalFailures,
                OutlookFolderIdentity.ServerFailures,
                OutlookFolderIdentity.Journal,
                OutlookFolderIdentity.RssSubscriptions,
                OutlookFolderIdentity.Contacts,
                OutlookFolderIdentity.SuggestedContacts,
                OutlookFolderIdentity.PublicFoldersFavorites,
                OutlookFolderIdentity.ManagedEmail,
                OutlookFolderIdentity.ToDo,
                OutlookFolderIdentity.Junk,
                OutlookFolderIdentity.Tasks,
                OutlookFolderIdentity.MinevioApplicationFolder
            };

            ShortIdle = TimeSpan.FromSeconds(30);
            MediumIdle = TimeSpan.FromSeconds(60);
            LongIdle = TimeSpan.FromSeconds(3*60);
        }
    }
}
