/*
 * Holds one process-wide context in the static Context property, which the version checks and the
 * event args read. InitSynchronizationContext must be called on the UI thread before any
 * marshalling happens. Until then every thread counts as the main thread, so InvokeForm runs work
 * inline and InvokeFormAsync falls back to the thread pool. Events go through one EventHolder per
 * args type, created on first use. Invoke raises an event synchronously on the UI thread and
 * rethrows handler exceptions to the caller. InvokeAsync queues the event, and its exceptions are
 * only logged.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using SolvaTra.Common.Cache;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;

namespace SolvaTra.Common.Context
{
    /// <summary>
    /// Per-process context of the add-in: the host application, its version, the event bus between
    /// components and the marshalling of work onto the UI thread.
    /// </summary>
    public abstract class SolvaTraContext
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Maps an args type to its EventHolder&lt;T&gt;. Values are typed as object because T
        /// varies. Guarded by its own lock.
        /// </summary>
        private readonly Dictionary<Type, object> _eventHolders = new Dictionary<Type, object>();
        private readonly GlobalCache _globalCache = new GlobalCache();
        private SynchronizationContext _synchronizationContext;
        private int _mainThreadId;
        private AnalyticsState _analyticsState;

        /// <summary>
        /// The static version checks dereference this, so it must be set before they are called.
        /// </summary>
        public static SolvaTraContext Context { get; set; }

        public int OfficeVersion { get; set; }

        public OfficeApplication OfficeApplication { get; set; }

        public object HostApplication { get; set; }

        public OfficeColorTheme ColorTheme { get; set; }

        public GlobalCache GlobalCache
        {
            get { return _globalCache; }
        }

        public IImageCacheManager ImageCacheManager { get; set; }

        public IProvidersManager ProvidersManager { get; set; }

        public IBrandingManager BrandingManager { get; set; }

        /// <summary>
        /// The add-in's components by name.
        /// </summary>
        public Dictionary<string, ComponentBase> Components { get; set; }

        public virtual IEnumerable<AccountType> SupportedAccountTypes
        {
            // Every member of the enum, including NotSet.
            get { return (AccountType[])Enum.GetValues(typeof(AccountType)); }
        }

        public virtual AnalyticsState AnalyticsState
        {
            get { return _analyticsState; }
            set { _analyticsState = value; }
        }

        public static bool Is2003()
        {
            // OfficeVersion holds the major version. For example, 12 makes IsBefore2010 true and
            // Is2010OrAbove false.
            return Context.OfficeVersion == 11;
        }

        public static bool IsBefore2010()
        {
            return Context.OfficeVersion < 14;
        }

        public static bool Is2010OrAbove()
        {
            return Context.OfficeVersion >= 14;
        }

        public static bool Is2013OrAbove()
        {
            return Context.OfficeVersion >= 15;
        }

        public static bool Is2016OrAbove()
        {
            return Context.OfficeVersion >= 16;
        }

        public abstract Guid GetContactChangeGuid(IntPtr explorerId);

        public abstract Contact GetCurrentContact(IntPtr explorerId);

        /// <summary>
        /// Makes the calling thread the UI thread: work passed to InvokeForm* runs on it from then on.
        /// </summary>
        public void InitSynchronizationContext()
        {
            // An existing context is kept, so this code posts to the same one other UI code
            // already uses.
            if (SynchronizationContext.Current == null)
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            }

            _synchronizationContext = SynchronizationContext.Current;
            // A second call from another thread moves the UI thread to that thread.
            _mainThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        public bool IsMainThread
        {
            // Before initialization every thread counts as main, so ValidateMainThread never logs.
            get { return _synchronizationContext == null || Thread.CurrentThread.ManagedThreadId == _mainThreadId; }
        }

        public void ValidateMainThread()
        {
            if (!IsMainThread)
            {
                // This only logs, with a stack trace. The call still continues on the wrong
                // thread.
                _log.ErrorFormat("Called from thread [{0}] instead of the UI thread [{1}]: {2}", Thread.CurrentThread.ManagedThreadId, _mainThreadId, Environment.StackTrace);
            }
        }

        public void InvokeForm(Action action)
        {
            if (IsMainThread)
            {
                // Runs directly on the UI thread, so exceptions propagate unchanged.
                action();
                return;
            }

            Exception error = null;
            // Send blocks until the action has run on the UI thread. The exception is caught there
            // so it can be thrown again on the calling thread.
            _synchronizationContext.Send(_ =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    error = e;
                }
            }, null);

            if (error != null)
            {
                // Rethrowing through ExceptionDispatchInfo keeps the original stack trace.
                ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        public void InvokeFormAsync(Action action)
        {
            SendOrPostCallback callback = _ =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // Errors are only logged, because no caller is waiting for the result.
                    _log.ErrorFormatEx("Failed to run [{0}] on the UI thread", e, action.Method.Name);
                }
            };

            if (_synchronizationContext != null)
            {
                _synchronizationContext.Post(callback, null);
            }
            else
            {
                // Without a UI context the action runs on a pool thread, not on the UI thread.
                ThreadPool.QueueUserWorkItem(s => callback(s));
            }
        }

        public void InvokeFormAsync(Action action, int delayMs)
        {
            // The delay counts from this call, and the action is then queued after any earlier
            // posts. For example, 500 posts it roughly half a second later.
            Task.Delay(delayMs).ContinueWith(t => InvokeFormAsync(action));
        }

        public EventHolder<T> GetEventHolder<T>() where T : SolvaTraContextEventArgs
        {
            lock (_eventHolders)
            {
                object holder;
                if (!_eventHolders.TryGetValue(typeof(T), out holder))
                {
                    // Created on first request from either a subscriber or a raiser, so handlers
                    // can subscribe before any event of that type has been raised.
                    holder = new EventHolder<T>();
                    _eventHolders[typeof(T)] = holder;
                }

                return (EventHolder<T>)holder;
            }
        }

        /// <summary>
        /// Raises the event on the UI thread and returns when every handler has run.
        /// </summary>
        public void Invoke<T>(object sender, T args) where T : SolvaTraContextEventArgs
        {
            // The holder is read on the UI thread at raise time. Since the call returns only after
            // all handlers have run, the caller can then read flags such as Cancel on args.
            InvokeForm(() => GetEventHolder<T>().Raise(sender, args));
        }

        /// <summary>
        /// Queues the event to be raised on the UI thread.
        /// </summary>
        public void InvokeAsync<T>(object sender, T args) where T : SolvaTraContextEventArgs
        {
            // Returns before the handlers run, so the caller cannot see what they set on args.
            InvokeFormAsync(() => GetEventHolder<T>().Raise(sender, args));
        }

        /// <summary>
        /// Queues the event to be raised on the UI thread once the delay has passed.
        /// </summary>
        public void InvokeAsync<T>(object sender, T args, int delayMs) where T : SolvaTraContextEventArgs
        {
            InvokeFormAsync(() => GetEventHolder<T>().Raise(sender, args), delayMs);
        }
    }
}
