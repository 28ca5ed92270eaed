namespace SolvaTra.Common.Objects.Producteev
{
    /// <summary>
    /// The levels of the task view's message popups.
    /// </summary>
    public static class ProducteevMessageStyle
    {
        public const int Success = 0;
        public const int Warning = 1;
        public const int Error = 2;
    }
}
