using System;
using System.Collections.Generic;

namespace SolvaTra.Common.Utilities
{
    public static class CommonExtensions
    {
        public static bool IsNullOrEmpty(this string value)
        {
            return string.IsNullOrEmpty(value);
        }

        /// <summary>
        /// The one element that matches, or the default when none or more than one match.
        /// </summary>
        public static T OnlySingle<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            var result = default(T);
            var found = false;
            foreach (var item in source)
            {
                if (!predicate(item))
                {
                    continue;
                }

                if (found)
                {
                    return default(T);
                }

                result = item;
                found = true;
            }

            return result;
        }

        /// <summary>
        /// The only element, or the default when there is none or more than one.
        /// </summary>
        public static T OnlySingle<T>(this IEnumerable<T> source)
        {
            return source.OnlySingle(item => true);
        }

        /// <summary>
        /// True for null, an empty string and an empty collection.
        /// </summary>
        public static bool IsNullOrEmpty<T>(this T value) where T : class
        {
            if (value == null)
            {
                return true;
            }

            var text = value as string;
            if (text != null)
            {
                return text.Length == 0;
            }

            var collection = value as System.Collections.IEnumerable;
            return collection != null && !collection.GetEnumerator().MoveNext();
        }

        /// <summary>
        /// The value of the key, or the default when the dictionary has no such key.
        /// </summary>
        public static TValue GetValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue value;
            return dictionary.TryGetValue(key, out value) ? value : default(TValue);
        }

        /// <summary>
        /// The strings joined with the separator, or null for a null sequence.
        /// </summary>
        /// <summary>
        /// The sequence, or an empty one for null.
        /// </summary>
        public static IEnumerable<T> AsSafe<T>(this IEnumerable<T> source)
        {
            return source ?? new T[0];
        }

        public static string StripHtml(this string html, bool decodeHtml = true)
        {
            return CommonUtils.StripHtml(html, decodeHtml);
        }

        public static string GetLastSubString(this string text)
        {
            return CommonUtils.GetLastSubString(text);
        }

        public static string JoinStrings(this IEnumerable<string> values, string separator)
        {
            return values == null ? null : string.Join(separator, values);
        }

        public static void SafeDispose(this IDisposable disposable)
        {
            SafeDispose(disposable, false);
        }

        /// <summary>
        /// Disposes a non-null object; with ignoreErrors an exception from Dispose is swallowed.
        /// </summary>
        public static void SafeDispose(this IDisposable disposable, bool ignoreErrors)
        {
            if (disposable == null)
            {
                return;
            }

            try
            {
                disposable.Dispose();
            }
            catch
            {
                if (!ignoreErrors)
                {
                    throw;
                }
            }
        }
    }
}
