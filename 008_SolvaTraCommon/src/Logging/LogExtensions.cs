/*
 * Adds formatted logging that also attaches an exception. Each method formats first, then passes
 * the exception as the second argument.
 */
using System;

namespace SolvaTra.Common.Logging
{
    /// <summary>
    /// Formatted logging with an exception attached.
    /// </summary>
    public static class LogExtensions
    {
        public static void ErrorFormatEx(this ILog log, string format, Exception exception, params object[] args)
        {
            // The format placeholders must match args, or string.Format throws FormatException
            // before anything is logged.
            log.Error(string.Format(format, args), exception);
        }

        public static void WarnFormatEx(this ILog log, string format, Exception exception, params object[] args)
        {
            log.Warn(string.Format(format, args), exception);
        }
    }
}
