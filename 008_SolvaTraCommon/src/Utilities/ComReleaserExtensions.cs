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
    }
}
