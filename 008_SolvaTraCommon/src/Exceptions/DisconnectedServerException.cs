/*
 * Exception type with a message and an optional inner cause. It derives from SolvaTraException, so
 * handlers of that base type also catch it.
 */
using System;

namespace SolvaTra.Common.Exceptions
{
    /// <summary>
    /// The service cannot be reached.
    /// </summary>
    public class DisconnectedServerException : SolvaTraException
    {
        public DisconnectedServerException(string message)
            : base(message)
        {
        }

        public DisconnectedServerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
