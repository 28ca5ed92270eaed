using System;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// Holds one COM object and releases it when disposed, unless it was unwrapped first.
    /// </summary>
    public sealed class ComReleaser<T> : IDisposable
    {
        private T _comObject;

        public ComReleaser(T comObject)
        {
            _comObject = comObject;
        }

        public T ComObject
        {
            get { return _comObject; }
        }

        public bool HasComObject
        {
            get { return _comObject != null; }
        }

        /// <summary>
        /// Hands the object over to the caller: disposing this wrapper no longer releases it.
        /// </summary>
        public T UnwrapComObject()
        {
            T comObject = _comObject;
            _comObject = default(T);
            return comObject;
        }

        public void Dispose()
        {
            if (_comObject != null)
            {
                ComReleaser.Release(_comObject);
                _comObject = default(T);
            }
        }
    }
}
