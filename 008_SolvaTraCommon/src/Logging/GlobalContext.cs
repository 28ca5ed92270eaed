/*
 * Typed wrappers over log4net's global properties, each read and written by its property name.
 */
namespace SolvaTra.Common.Logging
{
    /// <summary>
    /// Process-wide values every log line may print (%property{ComponentId} and the like).
    /// </summary>
    public static class GlobalContext
    {
        public static int ComponentId
        {
            // An unset property reads as 0. The setter stores the value as a boxed int.
            get { return (int)(log4net.GlobalContext.Properties["ComponentId"] ?? 0); }
            set { log4net.GlobalContext.Properties["ComponentId"] = value; }
        }

        public static string Hostname
        {
            // Reads as null while unset.
            get { return (string)log4net.GlobalContext.Properties["Hostname"]; }
            set { log4net.GlobalContext.Properties["Hostname"] = value; }
        }

        public static int Version
        {
            get { return (int)(log4net.GlobalContext.Properties["Version"] ?? 0); }
            set { log4net.GlobalContext.Properties["Version"] = value; }
        }
    }
}
