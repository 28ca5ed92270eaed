/*
 * Turns message created, moved and deleted notifications for one mail store into index, update or
 * delete requests sent to the indexing manager, keyed by the store id and message entry id. Each
 * handler first resolves the folder id to an identity and path through GetFolderInfo, which caches
 * results in _messages, and skips excluded folders. On online Exchange stores, creates are not
 * indexed at once but parked in _pendingCreates behind a timer that is pushed back on every
 * create; PendingCreatesTimerCallback later indexes and clears every parked entry, and a move
 * drops a parked create for its entry id. Each handler logs its exceptions rather than throwing
 * them.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using IndexingEngine;
using IndexingHelpers;
using IndexRequests;
using SolvaTra.Common;
using SolvaTra.Common.Logging;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Entities;
using SolvaTra.Outlook.Components.Indexing.Db;
using SolvaTra.Outlook.Components.Indexing.Entities;
using System.Runtime.CompilerServices;
using SolvatraRedLib;
using RDOStore = SolvatraRedLib.RDOStore;

namespace IndexEvents
{
  internal sealed class MessageEventSink : IDisposable
  {
    #region Static members

    private static readonly ILog _logger;

    /// <summary>
    /// Raw numbers compared against the int value of an OutlookFolderIdentity in
    /// OnMessageMovedEvent.
    /// </summary>
    private const int redDeletedItems = 2002;
    private const int redSearchPreview = 1001;

    #endregion

    #region Fields

    private readonly IndexingManager _indexingManager;
    private readonly RDOStore _rdoStore;
    private readonly bool _outbox;
    private readonly bool _onlineExchange;
    /// <summary>
    /// Folder id to identity and path, filled by GetFolderInfo the first time each folder id is
    /// seen and read from then on.
    /// </summary>
    private readonly Dictionary<string, Tuple<OutlookFolderIdentity, string>> _messages;
    private readonly string _storeId;
    /// <summary>
    /// Parked online Exchange creates keyed by entry id with their folder info; all access except
    /// RemovePending's emptiness check locks on this dictionary itself.
    /// </summary>
    private readonly Dictionary<string, Tuple<OutlookFolderIdentity, string>> _pendingCreates;
    private readonly Timer _pendingCreatesTimer;
    /// <summary>
    /// Entry id and UTC time of the last create that was parked without cancelling another, used to
    /// spot two creates less than 10 ms apart.
    /// </summary>
    private string _prevPendingEntryId;
    private DateTime _prevPendingOnTime;

    #endregion

    #region Init/Term

    [MethodImpl(MethodImplOptions.NoInlining)]
    static MessageEventSink()
    {
      _logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Dispose()
    {
      ComReleaser.Release(_rdoStore, false);

      // The null check lets Dispose run even when there is no timer.
      if (_pendingCreatesTimer != null) { _pendingCreatesTimer.Dispose(); }
    }

    #endregion

    #region Event handlers

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnMessageCreatedEvent(string entryId, string outlookFolderId)
    {
      using (var odc = new ODC("OnMessageCreatedEvent"))
      {
        try
        {
          // A failure while resolving the folder lands in the catch below, so the event is logged
          // and dropped.
          var folderInfo = GetFolderInfo(outlookFolderId);
          odc.AddOperationData(folderInfo.Item1);

          if (IndexingHelper.IsExcludedFolder(folderInfo.Item1))
          {
            // Ignore...
            odc.SubOperation = "ignore";
          }
          else
          {
            if (_onlineExchange)
            {
              lock (_pendingCreates)
              {
                // Two creates under 10 ms apart cancel the earlier one: A at 0 ms is recorded, B
                // at 4 ms removes A and clears the record, and C at 6 ms becomes the new record.
                if (_prevPendingEntryId != null && DateTime.UtcNow - _prevPendingOnTime < TimeSpan.FromMilliseconds(10))
                {
                  _logger.DebugFormat("Remove prev message entry id from online exchange delay queue [{0}]", _prevPendingEntryId.GetHashCode());
                  _pendingCreates.Remove(_prevPendingEntryId);
                  _prevPendingEntryId = null;
                }
                else
                {
                  _prevPendingEntryId = entryId;
                  _prevPendingOnTime = DateTime.UtcNow;
                }

                // The current entry is always parked, even when it just cancelled its predecessor;
                // a repeated entry id only overwrites its folder info.
                _pendingCreates[entryId] = folderInfo;

                // One-shot due in 5 seconds with an infinite period, restarted on every create, so
                // parked entries are released 5 seconds after the last create.
                _pendingCreatesTimer.Change(TimeSpan.FromSeconds(5), TimeSpan.FromMilliseconds(-1));

                odc.SubOperation = "delay";
                odc.AddOperationData(entryId.GetHashCode());
              }
            }
            else
            {
              // Queue...
              _logger.DebugFormat("Message created... [{0}] [{1}] [{2}]", folderInfo, _storeId, entryId.GetHashCode());
              // Stores other than online Exchange index the new message immediately.
              _indexingManager.ProcessCommand(new IndexMessageRequest(_storeId, entryId));
            }
          }

          // Set only when no exception was thrown, the ignore path included.
          odc.Successful = true;
        }
        catch (Exception e)
        {
          _logger.Error("Exception in message created", e);
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnMessageMovedEvent(string entryId, string outlookFolderId, string outlookOldFolderId, string oldEntryId)
    {
      using (var odc = new ODC("OnMessageMovedEvent"))
      {
        try
        {
          // Drops any parked create for the new entry id; the branches below decide which request,
          // if any, replaces it.
          RemovePending(entryId);

          var folderInfo = GetFolderInfo(outlookFolderId);
          var oldFolderInfo = GetFolderInfo(outlookOldFolderId);

          // A move whose target folder is the Outbox is indexed as a new item whatever the store
          // kind.
          if (folderInfo.Item1 == OutlookFolderIdentity.Outbox)
          {
            odc.SubOperation = "FromOutbox";
            _logger.DebugFormat("Message moved outbox folder, index item... [from: {0}] [{1}]", folderInfo, entryId.GetHashCode());
            _indexingManager.ProcessCommand(new IndexMessageRequest(_storeId, entryId));
          }
          else if (_outbox)
          {
            if (_onlineExchange)
            {
              // When the folder passed as old has the redDeletedItems value and the target is not
              // excluded, a Delete request is sent for the new entry id.
              if ((int) oldFolderInfo.Item1 == redDeletedItems && !IndexingHelper.IsExcludedFolder(folderInfo.Item1))
              {
                odc.SubOperation = "OnlineDeleted";
                _logger.DebugFormat("Message moved to online deleted items... [from: {0}] [Old: {1}] [New: {2}]", folderInfo, oldEntryId.GetHashCode(), entryId.GetHashCode());
                _indexingManager.ProcessCommand(new IndexMessageRequest(IndexMessageRequestType.Delete, _storeId, entryId));
              }
              else if (!IndexingHelper.IsExcludedFolder(oldFolderInfo.Item1))
              {
                // A redSearchPreview target gets a plain index request; any other target gets an
                // Update for the new entry id, the old entry id only being logged.
                if ((int) folderInfo.Item1 == redSearchPreview)
                {
                  odc.SubOperation = "OnlineSearchPreview";
                  _logger.DebugFormat("Message moved from search preview folder in online exchange store, index item... [to: {0}] [New: {1}]", oldFolderInfo, entryId.GetHashCode());
                  _indexingManager.ProcessCommand(new IndexMessageRequest(_storeId, entryId));
                }
                else
                {
                  odc.SubOperation = "OnlineMove";
                  _logger.DebugFormat("Message moved in exchange online store, reindex item... [from: {0}] [to: {1}] [Old: {2}] [New: {3}]", folderInfo, oldFolderInfo, oldEntryId.GetHashCode(), entryId.GetHashCode());
                  _indexingManager.ProcessCommand(new IndexMessageRequest(IndexMessageRequestType.Update, _storeId, entryId));
                }
              }
              else
              {
                // Ignore...
                odc.SubOperation = "ignore";
              }
            }
            else
            {
              if (!IndexingHelper.IsExcludedFolder(oldFolderInfo.Item1))
              {
                if ((int) folderInfo.Item1 == redSearchPreview)
                {
                  odc.SubOperation = "SearchPreview";
                  _logger.DebugFormat("Message moved from search preview folder in exchange store, index item... [to: {0}] [New: {1}]", oldFolderInfo, entryId.GetHashCode());
                  _indexingManager.ProcessCommand(new IndexMessageRequest(_storeId, entryId));
                }
                else
                {
                  odc.SubOperation = "Move";
                  _logger.DebugFormat("Message moved in exchange store, reindex item... [from: {0}] [to: {1}] [Old: {2}] [New: {3}]", folderInfo, oldFolderInfo, oldEntryId.GetHashCode(), entryId.GetHashCode());
                  // Outside online Exchange the request carries both the new and the old entry id.
                  _indexingManager.ProcessCommand(new IndexMessageRequest(_storeId, entryId, oldEntryId));
                }
              }
              else
              {
                // Ignore...
                odc.SubOperation = "ignore";
              }
            }
          }
          else
          {
            // Ignore...
            odc.SubOperation = "ignore";
          }

          odc.Successful = true;
        }
        catch (Exception e)
        {
          _logger.Error("Exception in message moved", e);
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void RemovePending(string entryId)
    {
      // Reading Count first lets an empty map skip the lock altogether.
      if (_pendingCreates.Count > 0)
      {
        lock (_pendingCreates)
        {
          _pendingCreates.Remove(entryId);
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void OnMessageDeletedEvent(string entryId, string outlookFolderId)
    {
      using (var odc = new ODC("OnMessageDeletedEvent"))
      {
        try
        {
          var folderInfo = GetFolderInfo(outlookFolderId);

          if (!IndexingHelper.IsExcludedFolder(folderInfo.Item1))
          {
            _logger.DebugFormat("Message deleted... [{0}] [{1}] [{2}]", folderInfo, _storeId, entryId.GetHashCode());
            // Deletes use the same exclusion check as creates, so only folders that could have
            // been indexed produce a Delete request.
            _indexingManager.ProcessCommand(new IndexMessageRequest(IndexMessageRequestType.Delete, _storeId, entryId));
          }
          else
          {
            // Ignore...
            odc.SubOperation = "ignore";
          }

          odc.Successful = true;
        }
        catch (Exception e)
        {
          _logger.Error("Exception in message deleted", e);
        }
      }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void PendingCreatesTimerCallback(object source)
    {
      // The lock is held for the whole drain, so a create arriving meanwhile waits and lands in
      // the cleared map for the next round.
      lock (_pendingCreates)
      {
        foreach (var pending in _pendingCreates)
        {
          _logger.DebugFormat("Message created (delay)... [{0}] [{1}] [{2}]", pending.Value, _storeId, pending.Key.GetHashCode());
          _indexingManager.ProcessCommand(new IndexMessageRequest(_storeId, pending.Key));
        }
        _pendingCreates.Clear();
      }
    }

    #endregion

    #region Private members

    [MethodImpl(MethodImplOptions.NoInlining)]
    private Tuple<OutlookFolderIdentity, string> GetFolderInfo(string outlookFolderId)
    {
      Tuple<OutlookFolderIdentity, string> folderInfo;
      // On a miss the folder is identified once and cached; if GetFolderInfoInner throws, nothing
      // is cached and the next event for that folder tries again.
      if (!_messages.ContainsKey(outlookFolderId))
      {
        _logger.InfoFormat("Identify new folder... [OnlineExchange: {0}] [{1}] [{2}]", _onlineExchange, _storeId, outlookFolderId);

        folderInfo = GetFolderInfoInner(outlookFolderId);

        _logger.InfoFormat("Identified folder... [{0}]", folderInfo);

        _messages.Add(outlookFolderId, folderInfo);
      }
      else
      {
        folderInfo = _messages[outlookFolderId];
      }

      return folderInfo;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private Tuple<OutlookFolderIdentity, string> GetFolderInfoInner(string outlookFolderId)
    {
      try
      {
        // The folder wrapper is released when the using block ends; the path is read first because
        // Identify takes both the path and the folder object.
        using (var rdoFolder = ComReleaser.Create((IRDOFolder2) _rdoStore.GetFolderFromID(outlookFolderId)))
        {
          var rdoFolderPath = rdoFolder.ComObject.FolderPath;

          return Tuple.Create(OutlookFolderIdentifier.Identify(rdoFolderPath, rdoFolder.ComObject), rdoFolderPath);
        }
      }
      catch (ArgumentException e)
      {
        // On online Exchange an unresolvable folder id becomes a system folder with path
        // "Invalid", which GetFolderInfo then caches; elsewhere the exception reaches the event
        // handler's catch.
        if (_onlineExchange)
        {
          // Line breaks in the message are replaced so the warning stays on one log line.
          _logger.WarnFormat("Failed to get folder object by id in online exchange, assume system folder [{0}]", e.Message.Replace("\n", " ").Replace("\r", " "));
          return Tuple.Create<OutlookFolderIdentity, string>(OutlookFolderIdentity.SystemFolder, "Invalid");
        }

        throw;
      }
    }

    #endregion
  }
}
