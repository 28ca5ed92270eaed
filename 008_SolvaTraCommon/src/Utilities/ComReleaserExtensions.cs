namespace SolvaTra.Common.Utilities
{
    public static class ComReleaserExtensions
    {
        /// <summary>
        /// Wraps the object so that disposing the wrapper releases it.
        /// </summary>
        public static ComReleaser<T> Create<T>(this T comObject)
        {
            return new ComReleaser<T>(comObject);
        }

        public static ComReleaser<T> ToComReleaser<T>(this T comObject)
        {
            return new ComReleaser<T>(comObject);
        }

        /// <summary>
        /// Drops one reference of the COM object, or every reference when finalRelease is set.
        /// </summary>
        public static void Release(this object comObject, bool finalRelease)
        {
            ComReleaser.Release(comObject, finalRelease);
        }
    }
}
