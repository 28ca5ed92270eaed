using System;

namespace SolvaTra.Common.Utilities
{
    public static class ArgChecker
    {
        public static void AssertArgNotNull(object arg, string argName)
        {
            if (arg == null)
            {
                throw new ArgumentNullException(argName);
            }
        }

        public static void AssertArgNotNullOrEmpty(string arg, string argName)
        {
            if (arg == null)
            {
                throw new ArgumentNullException(argName);
            }

            if (arg.Length == 0)
            {
                throw new ArgumentException("The value must not be empty", argName);
            }
        }
    }
}
