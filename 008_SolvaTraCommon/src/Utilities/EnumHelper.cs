using System;

namespace SolvaTra.Common.Utilities
{
    public static class EnumHelper
    {
        /// <summary>
        /// The enum member with the given value, or defaultValue when no member has it.
        /// </summary>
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
