using System;

namespace SolvaTra.Common.Utilities
{
    public static class EnumHelper
    {
        /// <summary>
        /// The enum member with the given value, or defaultValue when no member has it.
        /// </summary>
        /// <summary>
        /// True when every flag of check is set in value.
        /// </summary>
        public static bool IsFlagSet<T>(T value, T check) where T : struct
        {
            long flags = System.Convert.ToInt64(value);
            long wanted = System.Convert.ToInt64(check);
            return (flags & wanted) == wanted;
        }

        public static T Convert<T>(int value, T defaultValue) where T : struct
        {
            if (Enum.IsDefined(typeof(T), value))
            {
                return (T)Enum.ToObject(typeof(T), value);
            }

            return defaultValue;
        }
    }
}
