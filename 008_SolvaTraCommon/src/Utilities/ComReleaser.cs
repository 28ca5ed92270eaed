using System;
using System.Reflection;
using System.Runtime.InteropServices;
using SolvaTra.Common.Logging;

namespace SolvaTra.Common.Utilities
{
    /// <summary>
    /// Releases COM objects (runtime callable wrappers). Managed objects pass through untouched.
    /// </summary>
    public static class ComReleaser
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public static ComReleaser<T> Create<T>(T comObject)
        {
            return new ComReleaser<T>(comObject);
        }

        /// <summary>
        /// Drops one reference of the wrapper.
        /// </summary>
        public static void Release(object comObject)
        {
            Release(comObject, false);
        }

        /// <summary>
        /// Drops one reference of the wrapper, or every reference when finalRelease is set.
        /// </summary>
        public static void Release(object comObject, bool finalRelease)
        {
            if (comObject == null || !Marshal.IsComObject(comObject))
            {
                return;
            }

            try
            {
                if (finalRelease)
                {
                    Marshal.FinalReleaseComObject(comObject);
                }
                else
                {
                    Marshal.ReleaseComObject(comObject);
                }
            }
            catch (Exception e)
            {
                _log.Warn("Failed to release a COM object", e);
            }
        }

        /// <summary>
        /// Adds one reference to the wrapper, so that one more Release is needed before it goes.
        /// </summary>
        public static void Increment(object comObject)
        {
            if (comObject == null || !Marshal.IsComObject(comObject))
            {
                return;
            }

            IntPtr unknown = Marshal.GetIUnknownForObject(comObject);
            try
            {
                Marshal.GetObjectForIUnknown(unknown);
            }
            finally
            {
                Marshal.Release(unknown);
            }
        }
    }
}
