/*
 * Routes handler requests to one SqliteDbHandlersPool per pair of keys. Each pool is created on
 * its first request, with a factory bound to those two keys. Pools are never removed, and each new
 * pool starts with the pooling state last set here.
 */
using System;
using System.Collections.Generic;

namespace SolvaTra.Common.DbHandler
{
    /// <summary>
    /// One handler pool per pair of keys (for example a store and an item type), each keeping up
    /// to maxPoolSize idle handlers.
    /// </summary>
    public sealed class SqliteDbHandlersMultiPool<T> where T : SqliteDbHandler
    {
        private readonly Func<string, string, T> _createHandler;
        private readonly int _maxPoolSize;
        /// <summary>
        /// Also serves as the lock for _poolingEnabled. Tuple keys compare by value, so equal key
        /// pairs share one pool.
        /// </summary>
        private readonly Dictionary<Tuple<string, string>, SqliteDbHandlersPool<T>> _pools = new Dictionary<Tuple<string, string>, SqliteDbHandlersPool<T>>();
        private bool _poolingEnabled = true;

        public SqliteDbHandlersMultiPool(Func<string, string, T> createHandler, int maxPoolSize)
        {
            _createHandler = createHandler;
            _maxPoolSize = maxPoolSize;
        }

        public PooledDbHandler<T> GetHandler(string key1, string key2)
        {
            SqliteDbHandlersPool<T> pool;
            lock (_pools)
            {
                var key = Tuple.Create(key1, key2);
                if (!_pools.TryGetValue(key, out pool))
                {
                    pool = new SqliteDbHandlersPool<T>(() => _createHandler(key1, key2), _maxPoolSize);
                    pool.SetPoolingState(_poolingEnabled);
                    _pools.Add(key, pool);
                }
            }

            // Called outside the lock, so creating a handler for one key pair does not block
            // callers of other pairs.
            return pool.GetHandler();
        }

        public void SetPoolingState(bool enable)
        {
            List<SqliteDbHandlersPool<T>> pools;
            lock (_pools)
            {
                _poolingEnabled = enable;
                // _poolingEnabled is set before the copy is taken, so a pool created afterwards
                // already starts in the new state. The copied pools are updated outside the lock.
                pools = new List<SqliteDbHandlersPool<T>>(_pools.Values);
            }

            foreach (var pool in pools)
            {
                pool.SetPoolingState(enable);
            }
        }
    }
}
