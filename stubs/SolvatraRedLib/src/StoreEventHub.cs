// Stand-in for the MAPI wrapper library over a local mail store on disk.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;

namespace SolvatraRedLib
{
    /// <summary>
    /// The message events of one store, shared by every RDOStore object of that store in the
    /// process. Changes made through this library are raised right away; changes made on disk by
    /// anyone else (another process, a file copied into a folder) are raised from a
    /// FileSystemWatcher that runs while the store has subscribers. Paths this process changed
    /// itself are not raised a second time by the watcher.
    /// </summary>
    internal sealed class StoreEventHub
    {
        private static readonly ConcurrentDictionary<string, StoreEventHub> _hubs = new ConcurrentDictionary<string, StoreEventHub>();
        private static readonly ConcurrentDictionary<string, DateTime> _ownChanges = new ConcurrentDictionary<string, DateTime>();
        private static readonly TimeSpan OwnChangeWindow = TimeSpan.FromSeconds(10);

        private readonly object _lock = new object();
        private readonly LocalStore _store;
        private OnMessageCreatedEventHandler _created;
        private OnMessageMovedEventHandler _moved;
        private OnMessageDeletedEventHandler _deleted;
        private OnMessageCreatedEventHandler _modified;
        private FileSystemWatcher _watcher;

        private StoreEventHub(LocalStore store)
        {
            _store = store;
        }

        public static StoreEventHub For(LocalStore store)
        {
            return _hubs.GetOrAdd(store.Path, path => new StoreEventHub(store));
        }

        private void ChangeSubscribers(Action change)
        {
            lock (_lock)
            {
                change();
                UpdateWatcher();
            }
        }

        public void AddCreated(OnMessageCreatedEventHandler handler)
        {
            ChangeSubscribers(() => _created += handler);
        }

        public void RemoveCreated(OnMessageCreatedEventHandler handler)
        {
            ChangeSubscribers(() => _created -= handler);
        }

        public void AddMoved(OnMessageMovedEventHandler handler)
        {
            ChangeSubscribers(() => _moved += handler);
        }

        public void RemoveMoved(OnMessageMovedEventHandler handler)
        {
            ChangeSubscribers(() => _moved -= handler);
        }

        public void AddDeleted(OnMessageDeletedEventHandler handler)
        {
            ChangeSubscribers(() => _deleted += handler);
        }

        public void RemoveDeleted(OnMessageDeletedEventHandler handler)
        {
            ChangeSubscribers(() => _deleted -= handler);
        }

        /// <summary>Modified messages, given as (entry id, parent folder entry id).</summary>
        public void AddModified(OnMessageCreatedEventHandler handler)
        {
            ChangeSubscribers(() => _modified += handler);
        }

        public void RemoveModified(OnMessageCreatedEventHandler handler)
        {
            ChangeSubscribers(() => _modified -= handler);
        }

        public void RaiseModified(string fullPath)
        {
            var handler = _modified;
            if (handler == null || !_store.IsVisibleMessagePath(fullPath))
            {
                return;
            }
            var entryId = _store.MessageEntryId(fullPath);
            var folderId = _store.FolderEntryId(Path.GetDirectoryName(fullPath));
            foreach (OnMessageCreatedEventHandler h in handler.GetInvocationList())
            {
                Invoke(() => h(entryId, folderId));
            }
        }

        /// <summary>Marks paths this process is about to change, so the watcher skips them.</summary>
        public static void MarkOwnChange(params string[] paths)
        {
            var now = DateTime.UtcNow;
            foreach (var path in paths)
            {
                _ownChanges[Path.GetFullPath(path)] = now;
            }
        }

        public void RaiseCreated(string fullPath)
        {
            var handler = _created;
            if (handler == null || !_store.IsVisibleMessagePath(fullPath))
            {
                return;
            }
            var entryId = _store.MessageEntryId(fullPath);
            var folderId = _store.FolderEntryId(Path.GetDirectoryName(fullPath));
            foreach (OnMessageCreatedEventHandler h in handler.GetInvocationList())
            {
                Invoke(() => h(entryId, folderId));
            }
        }

        public void RaiseDeleted(string fullPath)
        {
            var handler = _deleted;
            if (handler == null || !_store.IsVisibleMessagePath(fullPath))
            {
                return;
            }
            var entryId = _store.MessageEntryId(fullPath);
            var folderId = _store.FolderEntryId(Path.GetDirectoryName(fullPath));
            foreach (OnMessageDeletedEventHandler h in handler.GetInvocationList())
            {
                Invoke(() => h(entryId, folderId));
            }
        }

        public void RaiseMoved(string oldFullPath, string newFullPath)
        {
            bool oldVisible = _store.IsVisibleMessagePath(oldFullPath);
            bool newVisible = _store.IsVisibleMessagePath(newFullPath);
            if (!oldVisible)
            {
                RaiseCreated(newFullPath);
                return;
            }
            if (!newVisible)
            {
                RaiseDeleted(oldFullPath);
                return;
            }
            var handler = _moved;
            if (handler == null)
            {
                return;
            }
            var entryId = _store.MessageEntryId(newFullPath);
            var oldEntryId = _store.MessageEntryId(oldFullPath);
            var fromFolderId = _store.FolderEntryId(Path.GetDirectoryName(oldFullPath));
            var toFolderId = _store.FolderEntryId(Path.GetDirectoryName(newFullPath));
            foreach (OnMessageMovedEventHandler h in handler.GetInvocationList())
            {
                Invoke(() => h(entryId, fromFolderId, toFolderId, oldEntryId));
            }
        }

        private static void Invoke(Action action)
        {
            // A failing subscriber must not break the change that raised the event nor the other
            // subscribers, as with MAPI notifications.
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Trace.TraceError("Store event handler failed: {0}", ex);
            }
        }

        private void UpdateWatcher()
        {
            bool wanted = _created != null || _moved != null || _deleted != null || _modified != null;
            if (wanted && _watcher == null && Directory.Exists(_store.Path))
            {
                _watcher = new FileSystemWatcher(_store.Path)
                {
                    IncludeSubdirectories = true,
                    NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite
                };
                _watcher.Created += (s, e) => { if (!IsOwnChange(e.FullPath)) RaiseCreated(e.FullPath); };
                _watcher.Changed += (s, e) => { if (!IsOwnChange(e.FullPath)) RaiseModified(e.FullPath); };
                _watcher.Deleted += (s, e) => { if (!IsOwnChange(e.FullPath)) RaiseDeleted(e.FullPath); };
                _watcher.Renamed += (s, e) => { if (!IsOwnChange(e.OldFullPath) && !IsOwnChange(e.FullPath)) RaiseMoved(e.OldFullPath, e.FullPath); };
                _watcher.EnableRaisingEvents = true;
            }
            else if (!wanted && _watcher != null)
            {
                _watcher.EnableRaisingEvents = false;
                _watcher.Dispose();
                _watcher = null;
            }
        }

        private static bool IsOwnChange(string fullPath)
        {
            DateTime time;
            var key = Path.GetFullPath(fullPath);
            if (_ownChanges.TryGetValue(key, out time))
            {
                if (DateTime.UtcNow - time < OwnChangeWindow)
                {
                    return true;
                }
                _ownChanges.TryRemove(key, out time);
            }
            return false;
        }
    }
}
