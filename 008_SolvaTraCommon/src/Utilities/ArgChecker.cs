/*
 * Guard helpers that throw a standard exception when a check fails and return quietly when it
 * passes, so a method can check its input in one line. AssertFileExist runs the null-or-empty
 * check first, so a null path gives ArgumentNullException and an empty path gives
 * ArgumentException, before any FileNotFoundException.
 */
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

        public static void AssertFileExist(string filePath, string argName)
        {
            AssertArgNotNullOrEmpty(filePath, argName);
            if (!System.IO.File.Exists(filePath))
            {
                throw new System.IO.FileNotFoundException("The file does not exist", filePath);
            }
        }

        /// <summary>
        /// Throws an exception of the given type with the message when the condition is false.
        /// </summary>
        public static void AssertIsTrue<TException>(bool condition, string message) where TException : Exception
        {
            if (!condition)
            {
                // TException needs a public constructor that takes one string, which Activator
                // calls with message; AssertIsTrue<InvalidOperationException>(false, "x") throws
                // an InvalidOperationException whose message is "x".
                throw (TException)Activator.CreateInstance(typeof(TException), message);
            }
        }

        public static void AssertArgNotNullOrEmpty(string arg, string argName)
        {
            if (arg == null)
            {
                throw new ArgumentNullException(argName);
            }

            // A string of only whitespace has a nonzero length and passes.
            if (arg.Length == 0)
            {
                throw new ArgumentException("The value must not be empty", argName);
            }
        }
    }
}
