using System;

namespace SolvaTra.Common.DbHandler
{
    /// <summary>
    /// A handler lent out by a pool; disposing it gives the handler back to its pool.
    /// </summary>
    public sealed class PooledDbHandler<T> : IDisposable where T : SqliteDbHandler
    {
        private readonly Action<T> _release;
        private T _dbHandler;

        internal PooledDbHandler(T dbHandler, Action<T> release)
        {
            _dbHandler = dbHandler;
            _release = release;
        }

        public T DbHandler
        {
            get
            {
                if (_dbHandler == null)
                {
                    throw new ObjectDisposedException(GetType().Name);
                }

                return _dbHandler;
            }
        }

        public void Dispose()
        {
            var dbHandler = _dbHandler;
            _dbHandler = null;
            if (dbHandler != null)
            {
                _release(dbHandler);
            }
        }
    }
}
