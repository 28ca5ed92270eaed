using SolvaTra.Common.Objects.Producteev;

namespace SolvaTra.Common.Cache
{
    /// <summary>
    /// Values shared by every window of the process for its lifetime.
    /// </summary>
    public sealed class GlobalCache
    {
        public ProducteevProject LastUsedProject { get; set; }
    }
}
