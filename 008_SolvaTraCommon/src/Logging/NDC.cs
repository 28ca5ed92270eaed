using System;

namespace SolvaTra.Common.Logging
{
    /// <summary>
    /// Nested diagnostic context: names the operation a thread is in; the layouts print it as
    /// %property{NDC}.
    /// </summary>
    public static class NDC
    {
        public static IDisposable Push(string message, params object[] args)
        {
            return log4net.ThreadContext.Stacks["NDC"].Push(args != null && args.Length > 0 ? string.Format(message, args) : message);
        }
    }
}
