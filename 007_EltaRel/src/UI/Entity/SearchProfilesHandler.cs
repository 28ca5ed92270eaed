/*
 * Debounces profile searches for one explorer window and provider. Each SearchProfiles call stores
 * the term, cancels the previous operation handle, creates a new one and restarts a one-shot
 * timer, so only the last term given within the delay reaches the social manager. When the timer
 * fires, OnDoSearch reads the term and the handle under the lock and starts the search.
 * OnSearchCompleted then marshals to the form and raises SearchResults, unless that handle was
 * canceled in the meantime. The timer object also serves as the lock for all the shared fields.
 */
using System;
using System.Threading;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects.Social;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Common.Context;

namespace EltaRel.UI.Entity
{
    internal sealed class SearchProfilesHandler
    {
        #region Consts.

        /// <summary>
        /// Debounce delay in milliseconds before a search starts.
        /// </summary>
        private const int _delayTime = 200;

        #endregion

        #region Fields.

        private readonly IntPtr _explorerId;
        private readonly string _providerId;
        private readonly System.Threading.Timer _delayTimer;
        private IOperationHandle _operationHandle;
        private string _searchTerm;
        #endregion

        public SearchProfilesHandler(IntPtr explorerId, string providerId)
        {
            _explorerId = explorerId;
            _providerId = providerId;
            // The timer is created unarmed; only Change in SearchProfiles starts it.
            _delayTimer = new System.Threading.Timer(OnDoSearch);
        }

        #region Events.

        public event Action<SocialProfile[]> SearchResults;

        #endregion

        #region Public methods.

        public void SearchProfiles(string searchTerm)
        {
            lock (_delayTimer)
            {
                _searchTerm = searchTerm;
                if (_operationHandle != null)
                {
                    _operationHandle.Cancel();
                }

                _operationHandle = new OperationHandle();
                // The period is Infinite, so the timer fires once, and each new call pushes it
                // back by the full delay.
                _delayTimer.Change(_delayTime, Timeout.Infinite);
            }
        }

        public void CancelSearch()
        {
            lock (_delayTimer)
            {
                // Canceling the handle also drops the results of a search already in flight,
                // because both completion checks test that handle.
                _searchTerm = null;
                if (_operationHandle != null)
                {
                    _operationHandle.Cancel();
                }

                _delayTimer.Change(Timeout.Infinite, Timeout.Infinite);
            }
        }

        #endregion

        #region Private methods.

        private void OnDoSearch(object state)
        {
            try
            {
                IOperationHandle operationHandle;
                String searchTerm;
                // The term and the handle are read together under the lock, so they always belong
                // to the same SearchProfiles call.
                lock (_delayTimer)
                {
                    searchTerm = _searchTerm;
                    operationHandle = _operationHandle;
                    _delayTimer.Change(Timeout.Infinite, Timeout.Infinite);
                }

                // A canceled handle here means a newer call or CancelSearch has replaced this
                // search.
                if (operationHandle.IsCanceled)
                {
                    return;
                }

                var outlookContext = OutlookContext.Context;
                outlookContext.SocialManager
                              .SearchProfiles(_explorerId, _providerId, searchTerm, operationHandle,
                                              profiles => this.OnSearchCompleted(profiles, operationHandle));
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, because the callback runs on a thread-pool
                // thread, where an unhandled exception would end the process.
                _log.Error("Failed to search for profiles after delay", ex);
            }
        }

        private void OnSearchCompleted(SocialProfile[] results, IOperationHandle operationHandle)
        {
            // Cancellation is checked before marshalling and again inside the form invoke, since
            // it can happen between the two checks.
            if (operationHandle.IsCanceled)
            {
                return;
            }

            var context = SolvaTraContext.Context;
            context.InvokeForm(() =>
            {
                if (!operationHandle.IsCanceled)
                {
                    if (SearchResults != null)
                    {
                        SearchResults(results);
                    }
                }
            });
        }

        #endregion
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
    }
}
