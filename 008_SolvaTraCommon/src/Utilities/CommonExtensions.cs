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
    }
}
