using System.Collections.Generic;

namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// Two streams are equal when they are the same stream with the same name and unread count.
    /// </summary>
    public class UserStreamCountEqualityComparer : IEqualityComparer<UserStream>
    {
        public bool Equals(UserStream x, UserStream y)
        {
            if (x == null || y == null)
            {
                return x == y;
            }

            return x.Id == y.Id && x.Source == y.Source && x.Name == y.Name && x.Count == y.Count;
        }

        public int GetHashCode(UserStream obj)
        {
            return obj == null ? 0 : obj.Id ^ obj.Count;
        }
    }
}
