/*
 * Sets up event-driven indexing for every store in a session. The constructor walks the store
 * collection and keeps an IndexStoreItemsByEventsHandler for each store that IndexingUtils
 * accepts; other stores are only logged. A store that throws during setup is logged and skipped,
 * so it does not stop the stores after it. The handlers stay in m_eventSinks until Dispose
 * disposes each one.
 */
using System;
using System.Collections.Generic;
using SolvaTra.Common.Logging;

namespace SolvaTra.Outlook.Components.Indexing
{
    internal sealed class IndexItemsByEventsHandler : IDisposable
    {
        private static readonly ILog Log;

        /// <summary>
        /// Holds the per-store handlers; it is filled only during construction and read in Dispose.
        /// </summary>
        private readonly List<IndexStoreItemsByEventsHandler> m_eventSinks = new List<IndexStoreItemsByEventsHandler>();

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public IndexItemsByEventsHandler(SolvatraRedLib.RDOSession session, IndexingManager indexingManager)
        {
            SolvaTra.Common.Utilities.ArgChecker.AssertArgNotNull(session, "session");
            SolvaTra.Common.Utilities.ArgChecker.AssertArgNotNull(indexingManager, "indexingManager");

            using (var storesReleaser = SolvaTra.Common.Utilities.ComReleaser.Create(session.Stores))
            {

                Log.InfoFormat("Init index items by event for stores... [Count: {0}]", storesReleaser.ComObject.Count);

                // The store collection is indexed from 1, so i runs from 1 up to and including
                // Count.
                for (int i = 1; i <= storesReleaser.ComObject.Count; i++)
                {
                    // A try around each store means one failing store does not abort setup of the
                    // rest.
                    try
                    {
                        // The store COM object is released once AddStore returns.
                        using (var storeReleaser = SolvaTra.Common.Utilities.ComReleaser.Create(storesReleaser.ComObject[i]))
                        {
                            Log.InfoFormat(
                                "Init store event handling... [{0}]",
                                storeReleaser.ComObject.Name);
                            AddStore(storeReleaser.ComObject, indexingManager);
    
                        }
                    }
                    catch (Exception ex)
                    {
                        Log.Error("Failed to add store to index by events", ex);
                    }
                }
            }
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            Log.Info("Dispose...");

            // Disposes every handler that was created during construction.
            foreach (IndexStoreItemsByEventsHandler item in m_eventSinks)
            {
                item.Dispose();
            }
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void AddStore(SolvatraRedLib.RDOStore store, IndexingManager indexingManager)
        {
            // Only stores that pass IsIndexableStore get a handler; the others are logged together
            // with their store kind.
            if (IndexingUtils.IsIndexableStore(store))
            {
                Log.InfoFormat(
                    "Create store index by events handler... [{0}]",
                    store.Name);

                var e = new IndexStoreItemsByEventsHandler(indexingManager, store);
                m_eventSinks.Add(e);
            }
            else
            {
                Log.InfoFormat(
                    "skipping non indexable store... [{0}] [{1}]",
                    store.Name,
                    store.StoreKind);
            }
        }

        [global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static IndexItemsByEventsHandler()
        {
            // The logger is named after the declaring type of this static constructor.
            Log = LogManager.GetLogger(global::System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        }
    }
}
