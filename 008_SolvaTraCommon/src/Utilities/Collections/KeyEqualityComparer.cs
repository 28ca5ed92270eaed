/*
 * Makes a hash-based collection or LINQ operator treat items whose selected keys are equal as one
 * item. Both members call the selector, so it must return equal keys for items that should match.
 */
using System;
using System.Collections.Generic;

namespace SolvaTra.Common.Utilities.Collections
{
    /// <summary>
    /// Compares items by a key taken from each (the key's default equality).
    /// </summary>
    public sealed class KeyEqualityComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, object> _keySelector;

        public KeyEqualityComparer(Func<T, object> keySelector)
        {
            ArgChecker.AssertArgNotNull(keySelector, "keySelector");
            _keySelector = keySelector;
        }

        public bool Equals(T x, T y)
        {
            return object.Equals(_keySelector(x), _keySelector(y));
        }

        public int GetHashCode(T obj)
        {
            var key = _keySelector(obj);
            // A null key hashes to 0, which agrees with object.Equals treating two null keys as
            // equal.
            return key == null ? 0 : key.GetHashCode();
        }
    }
}
