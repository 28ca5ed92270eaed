/*
 * Hands out handlers for one database, reusing an idle handler when one exists and calling the
 * factory when none does. Each handler goes out wrapped in a PooledDbHandler together with
 * Release. Release either puts the handler back on the idle stack or disposes it.
 */
using System;
using System.Collections.Generic;

namespace SolvaTra.Common.DbHandler
{
    /// <summary>
    /// Keeps up to maxPoolSize idle handlers of one database for reuse. With pooling off, every
    /// handler is disposed when given back, which closes its connection and releases the file.
    /// </summary>
    public sealed class SqliteDbHandlersPool<T> where T : SqliteDbHandler
    {
        private readonly Func<T> _createHandler;
        private readonly int _maxPoolSize;
        /// <summary>
        /// Last returned, first reused.
        /// </summary>
        private readonly Stack<T> _idleHandlers = new Stack<T>();
        private bool _poolingEnabled = true;

        public SqliteDbHandlersPool(Func<T> createHandler, int maxPoolSize)
        {
            _createHandler = createHandler;
            _maxPoolSize = maxPoolSize;
        }

        public PooledDbHandler<T> GetHandler()
        {
            T dbHandler = null;
            lock (_idleHandlers)
            {
                if (_idleHandlers.Count > 0)
                {
                    dbHandler = _idleHandlers.Pop();
                }
            }

            // The factory runs outside the lock, so a slow creation does not hold up releases.
            return new PooledDbHandler<T>(dbHandler ?? _createHandler(), Release);
        }

        public void SetPoolingState(bool enable)
        {
            // Turning pooling off disposes the idle handlers, outside the lock. Handlers in use at
            // that moment are disposed when they come back. Turning pooling on only affects later
            // releases.
            var toDispose = new List<T>();
            lock (_idleHandlers)
            {
                _poolingEnabled = enable;
                if (!enable)
                {
                    toDispose.AddRange(_idleHandlers);
                    _idleHandlers.Clear();
                }
            }

            foreach (var dbHandler in toDispose)
            {
                dbHandler.Dispose();
            }
        }

        private void Release(T dbHandler)
        {
            lock (_idleHandlers)
            {
                // Example: with maxPoolSize 2 and two handlers already idle, a third release
                // disposes its handler. With maxPoolSize 0, no handler is ever kept.
                if (_poolingEnabled && _idleHandlers.Count < _maxPoolSize)
                {
                    _idleHandlers.Push(dbHandler);
                    return;
                }
            }

            dbHandler.Dispose();
        }
    }
}
