/*
 * Turns the message events raised by one Redemption store into indexing work: each created, moved
 * or deleted notification becomes an IndexingManager request, or is skipped, depending on the kind
 * of folder the message came from or went to. Folder kinds come from a per-handler cache keyed by
 * folder entry id, so a folder is looked up in the store only until a result has been cached. For
 * Exchange Online stores, creation events are parked in a delay queue that a one-shot timer
 * flushes, which lets a quick duplicate creation replace the earlier entry. The constructor
 * subscribes to the three store events, and Dispose unsubscribes them before it releases the
 * store.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Threading;
using SolvaTra.Outlook.Common;
using RDOStore = SolvatraRedLib.RDOStore;
using RDOFolder = SolvatraRedLib.IRDOFolder2;
using RDOMail = SolvatraRedLib.RDOMail;
using RDOMsgStore = SolvatraRedLib.RDOStore;
using SolvatraRedLib;

using SolvaTra.Outlook.Common.Entities;
using System.Reflection;
using System.Runtime.CompilerServices;
using SolvaTra.Common.Utilities;
using SolvaTra.Common;
namespace SolvaTra.Outlook.Components.Indexing
{
    /// <summary>
    /// Handle Outlook stores events
    /// </summary>
    internal sealed class IndexStoreItemsByEventsHandler : IDisposable
    {
        #region Static Fields & Consts

        private static readonly SolvaTra.Common.Logging.ILog log =
            SolvaTra.Common.Logging.LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);


        #endregion

		#region Instance Fields

		private readonly IndexingManager _indexingManager;
		private readonly RDOStore _rdoStore;
		private readonly bool _isOnlineExchange;
		private readonly bool _ignoreMoveFromAndToMyFolder;
		/// <summary>
		/// Maps a folder entry id to its kind and folder path. It is filled by
		/// GetOutlookFolderIdentityByEntryId, entries are never removed, and the dictionary is also
		/// the lock object for its own access.
		/// </summary>
		private readonly Dictionary<string, Tuple<OutlookFolderIdentity, string>> _identifiedStoreFolders;
		/// <summary>
		/// Exchange Online message entry ids waiting for the timer callback to index them. The
		/// dictionary is also the lock that guards the two last-created fields below and the
		/// rearming of the timer.
		/// </summary>
		private readonly Dictionary<string, Tuple<OutlookFolderIdentity, string>> _delayQueue;
		/// <summary>
		/// Created disarmed in the constructor. Only the Exchange Online creation path arms it, and
		/// each time it does so it fires once.
		/// </summary>
		private readonly Timer _delayTimer;
        private readonly string _outlookScopeId;
        /// <summary>
        /// Time and entry id of the creation that opened the current duplicate window. The id is
        /// reset to null once a second creation inside the window has replaced it.
        /// </summary>
        private DateTime _lastMessageCreated;
        private string _lastMesageCreatedEntryId;
		#endregion

		#region ctor
		public IndexStoreItemsByEventsHandler(IndexingManager indexingManager, RDOMsgStore store)
		{
			_indexingManager = indexingManager;
			_rdoStore = store;
			// The store record key, used as the scope id on every request and deletion sent to the
			// indexing manager.
			_outlookScopeId = store.GetStoreRecordKey();
			_isOnlineExchange = store.IsExchangeOnlineStore();
			_ignoreMoveFromAndToMyFolder = true;
			_identifiedStoreFolders = new Dictionary<string, Tuple<OutlookFolderIdentity, string>>();
			_delayQueue = new Dictionary<string, Tuple<OutlookFolderIdentity, string>>();
			_delayTimer = new Timer(_delayTimer_TimerCallback, null, Timeout.Infinite, Timeout.Infinite);

			// Each handler catches and logs its own exceptions, so a failure while handling one
			// event is not passed back to the store that raised it.
			_rdoStore.OnMessageCreated += OnMessageCreatedEvent;
			_rdoStore.OnMessageMoved += OnMessageMovedEvent;
			_rdoStore.OnMessageDeleted += OnMessageDeletedEvent;
		}
		#endregion

		#region dtor

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Dispose()
		{
			// Unsubscribing before the store is released means no further event reaches this
			// instance through a released store object.
			_rdoStore.OnMessageCreated -= OnMessageCreatedEvent;
			_rdoStore.OnMessageMoved -= OnMessageMovedEvent;
			_rdoStore.OnMessageDeleted -= OnMessageDeletedEvent;
			ComReleaser.Release(_rdoStore, false);
			if (_delayTimer != null)
				_delayTimer.Dispose();
		}
		#endregion

		#region Inner Handlers

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnMessageCreatedEvent(string entryId, string folderEntryId)
		{
			using (var Cb = new SolvaTra.Common.Logging.ODC("OnMessageCreatedEvent"))
			{
				try
				{
					// Item1 is the folder kind, which decides whether the event is ignored; the
					// whole tuple (kind and path) is only logged or queued.
					var folderIdResult = GetOutlookFolderIdentityByEntryId(folderEntryId);
					Cb.AddOperationData(folderIdResult.Item1);

					if (!IndexingUtils.IsIgnoredFolder(folderIdResult.Item1))
					{
						if (_isOnlineExchange)
						{
							// Worked trace: A arrives at t=0 and becomes the last id, so the queue
							// is {A}. B arrives at t=4 ms, inside the window, so A is removed, the
							// last id is cleared and the queue is {B}. C arrives at t=6 ms; the
							// last id is null, so C opens a new window and the queue is {B, C}.
							lock (_delayQueue)
							{
								// exchange online has double message creation event,
								// add entry to delay queue, if second event not received with in 10 ms,
								// index that entry, if second received in less then 10 ms
								// remove the old one add he new entry to delay queue
								if (_lastMesageCreatedEntryId != null &&
									DateTime.UtcNow - _lastMessageCreated < TimeSpan.FromMilliseconds(10))
								{
									log.DebugFormat(
										"Remove prev message entry id from online exchange delay queue [{0}]",
										_lastMesageCreatedEntryId.GetHashCode());

									_delayQueue.Remove(_lastMesageCreatedEntryId);
									_lastMesageCreatedEntryId = null;
								}
								else
								{
									_lastMesageCreatedEntryId = entryId;
									_lastMessageCreated = DateTime.UtcNow;
								}
								// Keyed by entry id, so a repeated id overwrites its queued folder
								// instead of adding a second entry.
								_delayQueue[entryId] = folderIdResult;

                                // Each queued creation pushes the flush back to five seconds after
                                // the latest event, and the -1 period stops the timer from
                                // repeating. A burst of creations is therefore indexed together
                                // five seconds after the burst ends.
                                _delayTimer.Change(TimeSpan.FromSeconds(5), TimeSpan.FromMilliseconds(-1));
								Cb.SubOperation = "delay";
                                Cb.AddOperationData(entryId.GetHashCode());
                                Cb.Successful = true;
                                // Returns before the immediate indexing below; the queued entry is
                                // indexed later by _delayTimer_TimerCallback.
                                return;
							}
						}
						log.DebugFormat("Message created... [{0}] [{1}] [{2}]", folderIdResult, _outlookScopeId, entryId.GetHashCode());
                        // Stores that are not Exchange Online index the new message as soon as the
                        // event arrives.
                        _indexingManager.IndexItem(new Entities.IndexMessageRequest(_outlookScopeId, entryId));
					}
					else
					{
						Cb.SubOperation = "ignore";
					}
						
                    // Also reached on the ignore path, so only an exception leaves the operation
                    // marked unsuccessful.
                    Cb.Successful = true;
                }
				catch (Exception ex)
				{
					// The exception is logged and swallowed; the event is dropped.
					log.Error("Exception in message created", ex);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
        private void OnMessageMovedEvent(string entryId, string folderEntryIdFrom, string folderEntryIdTo, string oldEntryId)
        {
            using (var Cb = new SolvaTra.Common.Logging.ODC("OnMessageMovedEvent"))
            {
                try
                {
	                // Remove item from delay queue if it already moved.
                    RemoveFromDelayQueue(entryId);

                    // Both folders are identified before any branch runs. For a store that is not
                    // Exchange Online, a folder lookup that throws ends the handler in the catch,
                    // and nothing is indexed.
                    var folderFromIdResult = GetOutlookFolderIdentityByEntryId(folderEntryIdFrom);
                    var folderToIdResult = GetOutlookFolderIdentityByEntryId(folderEntryIdTo);
                    // The Outbox check comes first, regardless of store type or destination
                    // folder.
                    if (folderFromIdResult.Item1 == OutlookFolderIdentity.Outbox)
                    {
                        Cb.SubOperation = "FromOutbox";
                        // If trying to move from outbox (item has be sent or was sent),
                        // index the message again, the Redemption store event does not have
                        // information about the new entry id, so need to reload the item again.
                        // Moved from outbox, index again
                        log.DebugFormat("Message moved outbox folder, index item... [from: {0}] [{1}]",
                                        folderFromIdResult, entryId.GetHashCode());
                        _indexingManager.IndexItem(new Entities.IndexMessageRequest(_outlookScopeId, entryId));
                    }
                    else if (_ignoreMoveFromAndToMyFolder)
                    {
                        // move from my folder to outlook special folders are trigger when scheduling appointment/contact/task in calendar...
                        if (_isOnlineExchange)
                        {
                            // Online exchange mode,
                            // Redemption notifies the user about the "real" entry id of the message, so far that we can tell,
                            // but the server immediately moved the item.
                            // So when the event arrives, we can't rely on the old the "new" entry id,
                            // as the server might have generated a totally different one by now.
                            if (folderToIdResult.Item1 == OutlookFolderIdentity.RecoverableItems &&
                                !IndexingUtils.IsIgnoredFolder(folderFromIdResult.Item1))
                            {
                                // Exchange moved the item immediately, don't track again...
                                Cb.SubOperation = "OnlineDeleted";
                                // The item moved out of a tracked folder into RecoverableItems, so
                                // a Delete request keyed by the reported entry id is sent instead
                                // of a reindex.
                                log.DebugFormat("Message moved to online deleted items... [from: {0}] [Old: {1}] [New: {2}]",
                                                folderFromIdResult, oldEntryId.GetHashCode(), entryId.GetHashCode());
                                // Delete...
                                _indexingManager.IndexItem(new Entities.IndexMessageRequest(
                                                            SolvaTra.Outlook.Components.Indexing.Entities.IndexMessageRequestType.Delete,
                                                              _outlookScopeId, entryId));
                            }
                            else if (!IndexingUtils.IsIgnoredFolder(folderToIdResult.Item1))
                            {
                                // Moves out of the application folder are indexed as new items
                                // rather than treated as updates.
                                if (folderFromIdResult.Item1 == OutlookFolderIdentity.MinevioApplicationFolder)
                                {
                                    Cb.SubOperation = "OnlineSearchPreview";
                                    log.DebugFormat("Message moved from search preview folder in online exchange store, index item... [to: {0}] [New: {1}]",
                                                    folderToIdResult, entryId.GetHashCode());
                                    _indexingManager.IndexItem(new Entities.IndexMessageRequest(_outlookScopeId, entryId));
                                }
                                else
                                {
                                    // Exchange Online sends an Update request with only the new
                                    // entry id; the old id is only logged.
                                    Cb.SubOperation = "OnlineMove";
                                    log.DebugFormat("Message moved in exchange online store, reindex item... [from: {0}] [to: {1}] [Old: {2}] [New: {3}]",
                                                    folderFromIdResult, folderToIdResult, oldEntryId.GetHashCode(), entryId.GetHashCode());
                                    // Reindex the new message entry id
                                    _indexingManager.IndexItem(new Entities.IndexMessageRequest(
                                                                SolvaTra.Outlook.Components.Indexing.Entities.IndexMessageRequestType.Update,
                                                                  _outlookScopeId, entryId));
                                }
                            }
                            else
                            {
                                // Move to ignored folders...
                                Cb.SubOperation = "ignore";
                            }
                        }
                        else if (!IndexingUtils.IsIgnoredFolder(folderToIdResult.Item1))
                        {
                            // Same split as the online branch: leaving the application folder
                            // triggers a plain index of the new entry id.
                            if (folderFromIdResult.Item1 == OutlookFolderIdentity.MinevioApplicationFolder)
                            {
                                Cb.SubOperation = "SearchPreview";
                                log.DebugFormat("Message moved from search preview folder in exchange store, index item... [to: {0}] [New: {1}]",
                                                folderToIdResult, entryId.GetHashCode());
                                _indexingManager.IndexItem(new Entities.IndexMessageRequest(_outlookScopeId, entryId));
                            }
                            else
                            {
                                // Unlike the online branch, this request carries both the new and
                                // the old entry id.
                                Cb.SubOperation = "Move";
                                log.DebugFormat("Message moved in exchange store, reindex item... [from: {0}] [to: {1}] [Old: {2}] [New: {3}]",
                                                folderFromIdResult, folderToIdResult, oldEntryId.GetHashCode(), entryId.GetHashCode());
                                // Reindex the new message entry id
                                _indexingManager.IndexItem(new Entities.IndexMessageRequest(_outlookScopeId, entryId, oldEntryId));
                            }
                        }
                        else
                        {
                            // Move to ignored folders...
                            Cb.SubOperation = "ignore";
                        }
                    }
                    else 
                    {
                        // Move to ignored folders...
                        Cb.SubOperation = "ignore";
                    }
                    Cb.Successful = true;
                }
                catch (Exception ex)
                {
                    log.Error("Exception in message moved", ex);
                }
            }
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void RemoveFromDelayQueue(string entryId)
		{
			// Count is read outside the lock as a cheap skip when the queue is empty. The removal
			// itself takes the same lock as the creation handler and the timer callback.
			if (_delayQueue.Count > 0)
			{
				lock (_delayQueue)
				{
					_delayQueue.Remove(entryId);
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void OnMessageDeletedEvent(string entryId, string folderEntryId)
        {
            using (var Cb = new SolvaTra.Common.Logging.ODC("OnMessageDeletedEvent"))
            {
                try
                {
                    var folderIdResult = GetOutlookFolderIdentityByEntryId(folderEntryId);
					if (!IndexingUtils.IsIgnoredFolder(folderIdResult.Item1))
					{
						{
							log.DebugFormat("Message deleted... [{0}] [{1}] [{2}]",
								folderIdResult, _outlookScopeId, entryId.GetHashCode());
							// Deletions go straight to DeleteIndexedItem instead of an IndexItem
							// request.
							_indexingManager.DeleteIndexedItem(_outlookScopeId, entryId);
						}
					}
					else
					{
						Cb.SubOperation = "ignore";
					}

                    Cb.Successful = true;
                }
                catch (Exception ex)
                {
                    log.Error("Exception in message deleted", ex);
                }
            }
        }

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void _delayTimer_TimerCallback(object source)
		{
			// Uses the same lock as the creation path, so a creation that arrives during a flush
			// waits until the queue is cleared and then lands in the next firing.
			lock (_delayQueue)
			{
				// This timer callback exists to support exchange online mode, otherwise the queue is always empty
				foreach (var item in _delayQueue)
				{
					log.DebugFormat("Message created (delay)... [{0}] [{1}] [{2}]",
									item.Value, _outlookScopeId, item.Key.GetHashCode());

					_indexingManager.IndexItem(new Entities.IndexMessageRequest(_outlookScopeId, item.Key));
				}
				// Cleared only after every queued entry has been handed to IndexItem.
				_delayQueue.Clear();
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Tuple<OutlookFolderIdentity, string> GetOutlookFolderIdentityByEntryId(string entryId)
		{
			Tuple<OutlookFolderIdentity, string> folderResult;
			// The store lookup runs while this lock is held, so a slow lookup delays every other
			// event that needs a folder identity.
			lock (_identifiedStoreFolders)
			if (!_identifiedStoreFolders.ContainsKey(entryId))
			{
				log.InfoFormat("Identify new folder... [OnlineExchange: {0}] [{1}] [{2}]",
					_isOnlineExchange, _outlookScopeId, entryId);

				// If identification throws, nothing is cached, and the next event for this folder
				// tries again.
				folderResult = IdentifyFolderByEntryId(entryId);
				log.InfoFormat("Identified folder... [{0}]", folderResult);
				// Under the lock, so two events for a new folder arriving at once identify it once.
				_identifiedStoreFolders.Add(entryId, folderResult);
			}
			else
			{
				folderResult = _identifiedStoreFolders[entryId];
			}
			return folderResult;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private Tuple<OutlookFolderIdentity, string> IdentifyFolderByEntryId(string entryId)
		{
            try
            {
                // The folder is resolved through the store by its entry id; its path and the
                // folder object together decide its kind.
                using (var rdoFolder = ComReleaser.Create((RDOFolder)((IRDOStore)_rdoStore).GetFolderFromID(entryId, Type.Missing)))
                {
                    string folderPath = rdoFolder.ComObject.FolderPath;
                    return Tuple.Create(
                        OutlookFolderIdentifier.Identify(folderPath, rdoFolder.ComObject),
                        folderPath);
                }
            }
            catch (ArgumentException ex)
            {
                // Exchange Online maps an ArgumentException to Ignored with the path "Invalid".
                // The caller caches that result, so the folder stays ignored for the lifetime of
                // this handler.
                if (_isOnlineExchange)
                {
                    log.WarnFormat("Failed to get folder object by id in online exchange, assume system folder [{0}]",
                               ex.Message.Replace("\n", " ").Replace("\r", " "));

                    return Tuple.Create(OutlookFolderIdentity.Ignored, "Invalid");
                }
                // Other stores rethrow, and the calling event handler logs the exception and drops
                // the event.
                throw;
            }
		}
		#endregion
	}
}
