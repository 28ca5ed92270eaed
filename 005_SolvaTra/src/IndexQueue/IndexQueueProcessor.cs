/*
 * Buffers index and delete requests from any thread and applies them in batches on a timer thread
 * every 30 seconds. QueueIndexRequest and QueueDeletion append to their list under a lock on that
 * list. Each tick copies a list to an array, clears it and works on the copy, so callers are not
 * blocked while messages are read from the session or the index database is written. Deletions are
 * applied before index requests, grouped by store scope. A Delete request that resolves to an
 * indexed id is turned into a queued deletion, which the next tick performs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using IndexingEngine;
using IndexingHelpers;
using IndexRequests;
using MailItems;
using SolvaTra.Common;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Components.Indexing.Entities;
using SolvatraRedLib;

namespace IndexQueue
{
  internal sealed class IndexQueueProcessor : IDisposable
  {
    [MethodImpl(MethodImplOptions.NoInlining)]
    static IndexQueueProcessor()
    {
      IndexQueueProcessor.log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public IndexQueueProcessor(RDOSession rdoSession, IndexingManager indexingManager)
    {
      this.priorityQueue = new List<IndexMessageRequest>();
      this.deleteQueue = new List<Tuple<string, string>>();
      ArgChecker.AssertArgNotNull(rdoSession, "session");
      ArgChecker.AssertArgNotNull(indexingManager, "indexingManager");
      this.session = rdoSession;
      this.indexingManager = indexingManager;
      IndexQueueProcessor.log.Info("Init index queued items timer...");
      // System.Threading.Timer callbacks run on thread-pool threads and are not serialized, so a
      // tick that runs longer than the 30-second period can overlap with the next; each tick still
      // takes a disjoint snapshot of the lists.
      this.queueTimer = new Timer(new TimerCallback(this.OnQueueTimerTick), null, TimeSpan.FromSeconds(30.0), TimeSpan.FromSeconds(30.0));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void QueueIndexRequest(IndexMessageRequest request)
    {
      // Only null is rejected; duplicate requests are kept and can be processed twice in one
      // batch.
      ArgChecker.AssertArgNotNull(request, "request");
      lock (this.priorityQueue)
      {
        this.priorityQueue.Add(request);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void QueueDeletion(string pstScope, string entryId)
    {
      // Both values must be non-empty; the pair is stored as (scope, entry id) and grouped by
      // scope in DeleteQueuedItems.
      ArgChecker.AssertArgNotNullOrEmpty(pstScope, "pstScope");
      ArgChecker.AssertArgNotNullOrEmpty(entryId, "entryId");
      lock (this.deleteQueue)
      {
        this.deleteQueue.Add(Tuple.Create<string, string>(pstScope, entryId));
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Dispose()
    {
      // Stops further ticks only; requests still in either list stay unprocessed, and a tick
      // already running is not awaited.
      this.queueTimer.Dispose();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnQueueTimerTick(object state)
    {
      using (NDC.Push("OnQueueTimerTick", new object[0]))
      {
        using (ODC odc = new ODC("OnQueueTimerTick", 0))
        {
          try
          {
            // The counts are read without the locks as a cheap pre-check; an empty tick cancels
            // the operation record instead of reporting zero work.
            if (this.priorityQueue.Count > 0 || this.deleteQueue.Count > 0)
            {
              // Deletions run first, so ids that IndexQueuedItems queued during the previous tick
              // reach the database before this tick indexes new items.
              int deletedCount = this.ProcessDeleteQueue();
              int indexedCount = this.ProcessIndexQueue();
              // Data is added in order deleted, then indexed; both are snapshot sizes, not counts
              // of items that succeeded.
              odc.AddOperationData(deletedCount);
              odc.AddOperationData(indexedCount);
              odc.Successful = true;
            }
            else
            {
              odc.Cancel();
            }
          }
          catch (Exception ex)
          {
            // Exceptions are logged and swallowed so the timer keeps firing; both Process methods
            // already catch their own.
            IndexQueueProcessor.log.Error("Exception in queue timer tick", ex);
          }
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private int ProcessDeleteQueue()
    {
      try
      {
        if (this.deleteQueue.Count > 0)
        {
          Tuple<string, string>[] array;
          lock (this.deleteQueue)
          {
            // Copy and clear happen under one lock, so a concurrent QueueDeletion lands either in
            // this batch or in the next list. If DeleteQueuedItems throws, the copied pairs are
            // not re-queued.
            array = this.deleteQueue.ToArray();
            this.deleteQueue.Clear();
          }
          this.DeleteQueuedItems(array);
          // Returns the number of pairs taken: for example, 3 pairs over 2 scopes return 3,
          // although DeleteIndexedItem is called twice.
          return array.Length;
        }
      }
      catch (Exception ex)
      {
        IndexQueueProcessor.log.Error("Exception in delete ququed index items", ex);
      }
      return 0;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DeleteQueuedItems(IEnumerable<Tuple<string, string>> items)
    {
      // Groups entry ids (Item2) by scope (Item1) for one database call per scope:
      // (A,x),(B,y),(A,z) gives A:[x,z] and B:[y]. Duplicate ids within a scope are passed as they
      // are.
      foreach (var scopeGroup in from row in items
      group row.Item2 by row.Item1 into g
      select new
      {
        PstScope = g.Key,
        Items = g
      })
      {
        List<string> list = new List<string>();
        using (IEnumerator<string> enumerator2 = scopeGroup.Items.GetEnumerator())
        {
          while (enumerator2.MoveNext())
          {
            string item = enumerator2.Current;
            list.Add(item);
          }
        }
        IndexQueueProcessor.log.DebugFormat("Delete queued index items... [Scope: {0}] [Count: {1}]", new object[]
        {
          scopeGroup.PstScope,
          list.Count<string>()
        });
        this.indexingManager.DbHandler().DeleteIndexedItem(scopeGroup.PstScope, list);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private int ProcessIndexQueue()
    {
      try
      {
        if (this.priorityQueue.Count > 0)
        {
          IndexMessageRequest[] array;
          lock (this.priorityQueue)
          {
            // Same snapshot-and-clear rule as ProcessDeleteQueue; an exception anywhere in
            // IndexQueuedItems abandons the rest of the snapshot.
            array = this.priorityQueue.ToArray();
            this.priorityQueue.Clear();
          }
          this.IndexQueuedItems(array);
          return array.Length;
        }
      }
      catch (Exception ex)
      {
        IndexQueueProcessor.log.Error("Exception in index ququed items", ex);
      }
      return 0;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void IndexQueuedItems(IEnumerable<IndexMessageRequest> requests)
    {
      // GroupBy keeps scopes in first-seen order and requests within a scope in queue order, so
      // each scope gets one IndexItems call.
      var scopeGroups = from row in requests
      group row by row.PstScope into g
      select new
      {
        PstScope = g.Key,
        Items = g
      };
      // throttledMilliseconds sums the values returned by ThrottleIndexing and is subtracted from
      // elapsed time: after 2000 ms with 500 ms returned so far, 1500 is passed.
      int processed = 0;
      long throttledMilliseconds = 0L;
      Stopwatch stopwatch = Stopwatch.StartNew();
      foreach (var scopeGroup in scopeGroups)
      {
        List<MailItemInfo> itemsToIndex = new List<MailItemInfo>();
        foreach (IndexMessageRequest indexMessageRequest in scopeGroup.Items)
        {
          if (indexMessageRequest.GetRequestType() == IndexMessageRequestType.Add)
          {
            // A full extract; a null result (named view or caught COM failure) silently skips the
            // request.
            MailItemInfo itemInfo = this.CollectItemData(scopeGroup.PstScope, indexMessageRequest.GetEntryId(), true);
            if (itemInfo != null)
            {
              itemsToIndex.Add(itemInfo);
            }
          }
          else if (indexMessageRequest.GetRequestType() == IndexMessageRequestType.Update && indexMessageRequest.GetOldEntryId() != null)
          {
            // With a known old id the indexed record is re-keyed directly, without opening the
            // message; only hash codes of the ids are logged.
            IndexQueueProcessor.log.DebugFormat("Update index data... [{0}] [{1}]", new object[]
            {
              indexMessageRequest.GetEntryId().GetHashCode(),
              indexMessageRequest.GetOldEntryId().GetHashCode()
            });
            this.indexingManager.DbHandler().UpdateIndexData(indexMessageRequest.PstScope, indexMessageRequest.GetEntryId(), indexMessageRequest.GetOldEntryId());
          }
          else
          {
            // Reached by Delete, by Update without an old id, and by any other type; a type that
            // is neither Delete nor Update finds nothing to do below.
            MailItemInfo existingInfo = this.CollectItemData(scopeGroup.PstScope, indexMessageRequest.GetEntryId(), false);
            if (existingInfo != null)
            {
              // An Update or Delete without an old id looks up the indexed entry by subject
              // and conversation index from a partial extract of the current message.
              string indexedEntryId = this.indexingManager.DbHandler().FindIndexData(indexMessageRequest.PstScope, IndexItemType.Mail, existingInfo.GetSubject(), existingInfo.GetConversationIndex());
              if (indexedEntryId != null)
              {
                if (indexMessageRequest.GetRequestType() == IndexMessageRequestType.Delete)
                {
                  IndexQueueProcessor.log.DebugFormat("Queue entry id for deletion... [{0}]", new object[]
                  {
                    indexedEntryId.GetHashCode()
                  });
                  // The found indexed id, not the request's own id, is queued and deleted on the
                  // next tick.
                  this.QueueDeletion(indexMessageRequest.PstScope, indexedEntryId);
                }
                else if (indexMessageRequest.GetRequestType() == IndexMessageRequestType.Update)
                {
                  IndexQueueProcessor.log.DebugFormat("Update index data (online)... [{0}] [{1}]", new object[]
                  {
                    existingInfo.GetEntryId(),
                    indexedEntryId.GetHashCode()
                  });
                  // Re-keys the indexed record from the found id to the message's current entry
                  // id.
                  this.indexingManager.DbHandler().UpdateIndexData(indexMessageRequest.PstScope, existingInfo.GetEntryId(), indexedEntryId);
                }
              }
              else if (indexMessageRequest.GetRequestType() == IndexMessageRequestType.Update)
              {
                IndexQueueProcessor.log.InfoFormat("Failed to find old entry id for index update, index new item instead...", new object[0]);
                // Replaces the partial extract with a full one so the message is indexed as a new
                // item.
                existingInfo = this.CollectItemData(scopeGroup.PstScope, indexMessageRequest.GetEntryId(), true);
                itemsToIndex.Add(existingInfo);
              }
            }
          }
          processed++;
          // Throttling is applied after every request, including ones that produced nothing.
          throttledMilliseconds += IndexingHelper.ThrottleIndexing(processed, stopwatch.ElapsedMilliseconds - throttledMilliseconds);
        }
        IndexQueueProcessor.log.DebugFormat("Index queued items... [Scope: {0}] [Count: {1}]", new object[]
        {
          scopeGroup.PstScope,
          itemsToIndex.Count
        });
        // Called for every scope, even when itemsToIndex is empty.
        this.indexingManager.IndexItems(scopeGroup.PstScope, itemsToIndex);
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private MailItemInfo CollectItemData(string pstScope, string entryId, bool full)
    {
      try
      {
        IndexQueueProcessor.log.DebugFormat("Collect index item data... [Scope: {0}] [Id: {1}] [full: {2}]", new object[]
        {
          pstScope,
          entryId.GetHashCode(),
          full
        });
        // The using block disposes the ComReleaser on every exit path, including the early return
        // from extraction.
        using (ComReleaser<RDOMail> comReleaser = ComReleaser.Create<RDOMail>(this.session.GetMessageFromID(entryId, Type.Missing, Type.Missing)))
        {
          // Named views yield null without extraction.
          if (!comReleaser.ComObject.IsNamedView())
          {
            return this.indexingManager.DataExtractor().ExtractItemInfo(comReleaser.ComObject, full);
          }
        }
      }
      catch (COMException ex)
      {
        // Only COMException is caught; the two listed codes or a MAPI_E_NOT_FOUND message are
        // logged as warnings, other COM errors as errors, and all return null. Other exceptions
        // propagate to ProcessIndexQueue.
        if (ex.ErrorCode == unchecked((int)0x80040115))
        {
          IndexQueueProcessor.log.Warn("Failed to collect index item data, no connection to exchange, skip", ex);
        }
        else if (ex.ErrorCode == unchecked((int)0x8004010F) || ex.Message.Contains("MAPI_E_NOT_FOUND"))
        {
          IndexQueueProcessor.log.Warn("Failed to collect index item data, message not found, skip", ex);
        }
        else
        {
          IndexQueueProcessor.log.Error("Failed to collect index item data, skip", ex);
        }
      }
      return null;
    }

    /// <summary>
    /// Pending index requests; the list is also the lock object guarding itself.
    /// </summary>
    private readonly List<IndexMessageRequest> priorityQueue;

    /// <summary>
    /// Pending (scope, entry id) pairs, locked on itself.
    /// </summary>
    private readonly List<Tuple<string, string>> deleteQueue;

    private readonly RDOSession session;

    private readonly IndexingManager indexingManager;

    private readonly Timer queueTimer;

    private static readonly ILog log;
  }
}
