/*
 * Periodically compares item entry ids in each indexable store folder with the ids recorded in the
 * index, then sends index requests for the missing ones and delete requests for leftovers. A timer
 * fires 10 minutes after construction and then every 30 minutes; each tick reads stored timestamps
 * to decide whether a run is due and whether it covers all stores, and skips when the server check
 * fails or indexing has not finished. ReconcileStore loads the indexed ids into a set,
 * MatchFolderItems removes each id it finds and collects ids absent from the set, and the set's
 * remainder is treated as leftover. Dispose clears running, which the long run checks between
 * stores and table pages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using FolderStates;
using IndexingEngine;
using IndexingHelpers;
using IndexRequests;
using SolvaTra.Common;
using SolvaTra.Common.Config;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Mapi;
using SolvaTra.Outlook.Components.Indexing.Db;
using SolvaTra.Outlook.Components.Indexing.Entities;
using SolvatraRedLib;

namespace IndexReconciliation
{
  internal sealed class IndexReconciliationScheduler : IDisposable
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    static IndexReconciliationScheduler()
    {
      // The items table gets this single column, which MatchFolderItems reads as the first cell of
      // each row.
      IndexReconciliationScheduler.tableColumns = new string[]
      {
        OutlookHelper.GetSchema(MAPIPropertyTag.PR_LONGTERM_ENTRYID_FROM_TABLE)
      };
      IndexReconciliationScheduler.log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public IndexReconciliationScheduler(RDOSession rdoSession, IndexingManager indexingManager)
    {
      // An incremental run is due 6 hours after the last run; an all-stores run 5 days after the
      // last complete one.
      this.indexReconciliationCheckEvery = TimeSpan.FromHours(6.0);
      this.indexReconciliationCheckComplete = TimeSpan.FromDays(5.0);
      this.running = true;
      ArgChecker.AssertArgNotNull(rdoSession, "session");
      ArgChecker.AssertArgNotNull(indexingManager, "indexingManager");
      this.session = rdoSession;
      this.indexingManager = indexingManager;
      // mOffice365 is only determined when this setting is on and stays false otherwise. The timer
      // below is created either way.
      if (ConfigManager.IsSettingTrue(SettingName.RunIndexReconciliation, false))
      {
        using (var comReleaser = ComReleaser.Create<RDOStores>(session.Stores))
        {
          using (var comReleaser2 = ComReleaser.Create<RDOStore>(comReleaser.ComObject.DefaultStore))
          {
            this.mOffice365 = comReleaser2.ComObject.IsExchangeOnlineStore();
          }
        }
      }
      // First tick after 10 minutes, then every 30 minutes.
      this.indexReconciliationTimer = new Timer(new TimerCallback(this.OnReconciliationTimerTick), null, TimeSpan.FromMinutes(10.0), TimeSpan.FromMinutes(30.0));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Dispose()
    {
      // Stops work at the next check of running; a tick in progress is not awaited.
      this.running = false;
      this.indexReconciliationTimer.Dispose();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnReconciliationTimerTick(object state)
    {
      using (NDC.Push("IndexReconciliation", new object[0]))
      {
        using (ODC odc = new ODC("IndexReconciliation", 0))
        {
          // TryEnter without a timeout: a tick arriving while a run is still going (runs include
          // many sleeps) cancels its record and returns. The return sits before the try, so the
          // finally only exits a lock that was taken.
          if (!Monitor.TryEnter(this.tickLock))
          {
            odc.Cancel();
            return;
          }
          try
          {
            IndexReconciliationScheduler.log.Info("Start index reconciliation iteration tick, check last run and indexing status...");
            bool fullCheck;
            // For example, last complete run 6 days ago gives allStores true; last complete 2 days
            // ago and last run 7 hours ago on a non-Office-365 store gives allStores false with
            // fullCheck true, so only the stores GetIndexableFolders returns for false are
            // checked.
            bool allStores = this.IsReconciliationDue(out fullCheck);
            if (allStores || fullCheck)
            {
              // When neither condition holds, the tick logs a warning and ends without cancelling
              // or marking the record successful.
              if (IndexingHelper.ReadCachedModeTimeLimit(this.session, null) < 1 || IndexingHelper.CanOpenIpmRootFolder(this.session))
              {
                // Runs only once overall indexing reports Finished.
                if (IndexingDBHandler.GetIndexingProgress().Status == IndexingProgressStatus.Finished)
                {
                  IndexReconciliationScheduler.log.InfoFormat("Get indexable folders... [AllStores: {0}]", new object[]
                  {
                    allStores
                  });
                  int total;
                  // Per the log text, Item1 is the store scope, Item3 the Exchange flag and Item2
                  // the folder states.
                  foreach (Tuple<string, List<FolderIndexState>, bool> tuple in IndexingHelper.GetIndexableFolders(this.session, allStores, out total))
                  {
                    if (tuple.Item2.Count > 0)
                    {
                      IndexReconciliationScheduler.log.InfoFormat("Process store folders... [PST: {0}] [Exchange: {1}] [Count: {2}]", new object[]
                      {
                        tuple.Item1,
                        tuple.Item3,
                        tuple.Item2.Count
                      });
                      this.ReconcileStore(tuple.Item1, tuple.Item3, tuple.Item2);
                      if (!this.running)
                      {
                        // Returning on stop skips the timestamp updates, so the run stays due.
                        return;
                      }
                      Thread.Sleep(10000);
                    }
                    else
                    {
                      IndexReconciliationScheduler.log.WarnFormat("Ignore store reconciliation as no folders were found in the store [{0}] [Exchange: {1}]", new object[]
                      {
                        tuple.Item1,
                        tuple.Item3
                      });
                    }
                  }
                  IndexReconciliationScheduler.log.Info("Done.");
                  // Stored as DateTime.UtcNow.ToString() and parsed back by
                  // ConfigManager.GetDateTime in IsReconciliationDue. The run stamp is written
                  // even when some stores were skipped as empty; the complete stamp only after an
                  // all-stores run.
                  ConfigManager.SetSetting(SettingName.LastIndexReconciliationRun, DateTime.UtcNow.ToString());
                  if (allStores)
                  {
                    ConfigManager.SetSetting(SettingName.LastIndexReconciliationCheckComplete, DateTime.UtcNow.ToString());
                  }
                  odc.Successful = true;
                }
                else
                {
                  odc.Cancel();
                  IndexReconciliationScheduler.log.Info("Indexing not finished, skip.");
                }
              }
              else
              {
                IndexReconciliationScheduler.log.Warn("Not connected to server, skip.");
              }
            }
            else
            {
              odc.Cancel();
              IndexReconciliationScheduler.log.Info("Too early, skip.");
            }
          }
          catch (Exception ex)
          {
            IndexReconciliationScheduler.log.Error("Exception in index reconciliation", ex);
          }
          finally
          {
            Monitor.Exit(this.tickLock);
          }
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool IsReconciliationDue(out bool fullCheck)
    {
      // A missing setting defaults to DateTime.MinValue, so the first check is due at once; on
      // Office 365 stores fullCheck is always false and only the 5-day all-stores run applies.
      fullCheck = (!this.mOffice365 && ConfigManager.GetDateTime(SettingName.LastIndexReconciliationRun, DateTime.MinValue) < DateTime.UtcNow - this.indexReconciliationCheckEvery);
      return ConfigManager.GetDateTime(SettingName.LastIndexReconciliationCheckComplete, DateTime.MinValue) < DateTime.UtcNow - this.indexReconciliationCheckComplete;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void ReconcileStore(string pstScope, bool isExchangeStore, IEnumerable<FolderIndexState> indexableFolders)
    {
      using (ODC odc = new ODC("StoreReconciliation", isExchangeStore, 0))
      {
        odc.AddOperationData(new string[]
        {
          pstScope
        });
        List<string> itemsToIndex = new List<string>();
        IndexReconciliationScheduler.log.InfoFormat("Get indexed entry ids for the store... [{0}]", new object[]
        {
          pstScope
        });
        // The set is consumed: MatchFolderItems removes each id it finds, leaving only ids seen in
        // no scanned folder.
        HashSet<string> indexedItems = IndexingDbQueryHelper.GetAllItemIds(pstScope);
        Thread.Sleep(3000);
        IndexReconciliationScheduler.log.InfoFormat("Match folders items to indexed items... [IndexedItems: {0}]", new object[]
        {
          indexedItems.Count
        });
        this.MatchFolderItems(indexableFolders, itemsToIndex, indexedItems);
        if (!this.running)
        {
          return;
        }
        IndexReconciliationScheduler.log.InfoFormat("Index missing and delete leftovers... [Pst: {0}] [Index: {1}] [Delete: {2}]", new object[]
        {
          pstScope,
          itemsToIndex.Count,
          indexedItems.Count
        });
        // Missing ids are sent through the two-argument IndexMessageRequest constructor; leftovers
        // below get an explicit Delete type.
        using (List<string>.Enumerator enumerator = itemsToIndex.GetEnumerator())
        {
          while (enumerator.MoveNext())
          {
            string item = enumerator.Current;
            IndexMessageRequest req = new IndexMessageRequest(pstScope, item);
            this.indexingManager.ProcessCommand(req);
          }
        }
        using (HashSet<string>.Enumerator enumerator2 = indexedItems.GetEnumerator())
        {
          while (enumerator2.MoveNext())
          {
            string leftover = enumerator2.Current;
            this.indexingManager.ProcessCommand(new IndexMessageRequest(IndexMessageRequestType.Delete, pstScope, leftover));
          }
        }
        odc.Successful = true;
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void MatchFolderItems(IEnumerable<FolderIndexState> indexableFolders, List<string> itemsToIndex, HashSet<string> indexedItems)
    {
      foreach (FolderIndexState folderState in indexableFolders)
      {
        IndexReconciliationScheduler.log.DebugFormat("Iterate folder... [ItemsToIndex: {0}] [IndexedItems: {1}]", new object[]
        {
          itemsToIndex.Count,
          indexedItems.Count
        });
        // Both folders are wrapped so they are disposed when this folder's scan ends; the table
        // uses the destination folder when present, otherwise the source.
        using (ComReleaser.Create<RDOFolder>(folderState.GetDestinationFolder()))
        {
          using (ComReleaser.Create<RDOFolder>(folderState.GetSourceFolder()))
          {
            using (ComReleaser<MAPITable> comReleaser = IndexReconciliationScheduler.OpenItemsTable(folderState.GetDestinationFolder() ?? folderState.GetSourceFolder()))
            {
              for (;;)
              {
                // Reads up to 1000 rows per call; a null or empty page ends the folder.
                object[] rows = (object[])comReleaser.ComObject.GetRows(1000);
                if (rows == null || rows.Length == 0)
                {
                  break;
                }
                foreach (object row in rows)
                {
                  // The first cell holds the entry id bytes, converted to hex so it compares with
                  // the ids in the set.
                  string entryId = CommonUtils.BytesToHexString(((object[])row)[0]);
                  // Empty ids are skipped. An id absent from the set is added; an id that appears
                  // in two scanned folders is removed on first sight and added on the second.
                  if (!entryId.IsNullOrEmpty() && !indexedItems.Remove(entryId))
                  {
                    itemsToIndex.Add(entryId);
                  }
                }
                // When a stop interrupts a scan, the method returns with partial lists.
                // ReconcileStore then checks running and does not process them.
                if (!this.running)
                {
                  return;
                }
                // One-second pause between pages, and another after each folder.
                Thread.Sleep(1000);
              }
            }
          }
        }
        Thread.Sleep(1000);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static ComReleaser<MAPITable> OpenItemsTable(IRDOFolder folder)
    {
      ComReleaser<MAPITable> result;
      using (ComReleaser<RDOItems> comReleaser = ComReleaser.Create<RDOItems>(folder.Items))
      {
        MAPITable mapitable = comReleaser.ComObject.MAPITable;
        // Restricts rows to the single long-term entry id column so each page carries only ids.
        mapitable.Columns = IndexReconciliationScheduler.tableColumns;
        using (ComReleaser<TableFilter> comReleaser2 = ComReleaser.Create<TableFilter>(mapitable.Filter))
        {
          // The filter is an OR of two prefix content restrictions on the same property tag,
          // matching IPM.Note or IPM.Appointment; Restrict applies it before any rows are read.
          using (ComReleaser<RestrictionOr> comReleaser3 = ComReleaser.Create<RestrictionOr>((RestrictionOr)comReleaser2.ComObject.SetKind(RestrictionKind.RES_OR)))
          {
            using (ComReleaser<RestrictionContent> comReleaser4 = ComReleaser.Create<RestrictionContent>((RestrictionContent)comReleaser3.ComObject.Add(RestrictionKind.RES_CONTENT)))
            {
              comReleaser4.ComObject.ulFuzzyLevel = ContentFuzzyLevel.FL_PREFIX;
              comReleaser4.ComObject.ulPropTag = 1703967;
              comReleaser4.ComObject.lpProp = "IPM.Note";
              using (ComReleaser<RestrictionContent> comReleaser5 = ComReleaser.Create<RestrictionContent>((RestrictionContent)comReleaser3.ComObject.Add(RestrictionKind.RES_CONTENT)))
              {
                comReleaser5.ComObject.ulFuzzyLevel = ContentFuzzyLevel.FL_PREFIX;
                comReleaser5.ComObject.ulPropTag = 1703967;
                comReleaser5.ComObject.lpProp = "IPM.Appointment";
                comReleaser2.ComObject.Restrict();
                // The table gets a new wrapper that the caller disposes; the helper wrappers are
                // disposed when the using blocks end.
                result = ComReleaser.Create<MAPITable>(mapitable);
              }
            }
          }
        }
      }
      return result;
    }

    private readonly TimeSpan indexReconciliationCheckEvery;

    private readonly TimeSpan indexReconciliationCheckComplete;

    private readonly RDOSession session;

    private readonly IndexingManager indexingManager;

    /// <summary>
    /// Set only in the constructor, and only when RunIndexReconciliation is on.
    /// </summary>
    private readonly bool mOffice365;

    private readonly Timer indexReconciliationTimer;

    private static readonly ILog log;

    /// <summary>
    /// Written by Dispose and read on the timer thread between stores, pages and before requests
    /// are sent.
    /// </summary>
    private bool running;

    /// <summary>
    /// Used only with Monitor.TryEnter, so ticks never wait on it.
    /// </summary>
    private readonly object tickLock = new object();

    private static readonly string[] tableColumns;
  }
}
