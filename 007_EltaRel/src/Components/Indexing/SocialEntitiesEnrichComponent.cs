/*
 * Walks every cached store, queries its indexed mail items with a wildcard query and builds a
 * Contact from each item's title and custom data, pausing three seconds per item. When it
 * finishes, it records the UTC run time and clears its running flag. InitializeAsync does nothing.
 */
using System;
using System.Reflection;
using System.Threading;

using SolvaTra.Common;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Components.Indexing.Db;
using SolvaTra.Outlook.Components.Indexing.Entities;

namespace EltaRel.Components.Indexing
{
    internal sealed class SocialEntitiesEnrichComponent : ComponentBase
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private DateTime _lastRunDateTime;
        /// <summary>
        /// Set while a run is in progress; EnreachFull returns early whenever it is set.
        /// </summary>
        private bool _isCurrentlyRunning;

        public string[] DependenciesComponents { get { return null; } }

        public override string Name
        {
            get { return "SocialEntitiesEnrichComponent"; }
        }

        public override void InitializeAsync()
        {
        }

        private void EnreachFull()
        {
            try
            {
                if (_isCurrentlyRunning)
                {
                    return;
                }

                _log.Info("Statring Full Enreach !");

                _isCurrentlyRunning = true;

                // Iterate all Stores
                foreach (var store in OutlookContext.Context.OutlookCache.StoresData)
                {
                    // Get All Email items For each Store
                    var metadataList = IndexingDbQueryHelper.Query("*", store.StoreId, IndexItemType.Mail, -1, 0);

                    // Enreach All Items in current Store
                    foreach (var metadata in metadataList)
                    {
                        var contact = new Contact(metadata.Title, metadata.CustomData);

                        // A three-second pause per item, so a store with 100 mail items takes at
                        // least 300 seconds.
                        Thread.Sleep(3000);
                    }
                }
                _log.Info("Full Enreach Finished !");
            }
            catch (Exception ex)
            {
                _log.Error("Error", ex);
            }
            finally
            {
                // Set Last Sync Time
                _lastRunDateTime = DateTime.UtcNow;
                // Runs on every exit from the try block, so the time is recorded after a failed
                // run as well as a finished one.
                SetLastSyncTime(_lastRunDateTime);

                _isCurrentlyRunning = false;
            }
        }

        private void GetLastSyncTime()
        {
        }

        private void SetLastSyncTime(DateTime date)
        {
        }
    }
}
