using System;

namespace SolvaTra.Common.Exceptions
{
    /// <summary>
    /// Base of the product's own errors.
    /// </summary>
    public class SolvaTraException : Exception
    {
        public SolvaTraException(string message)
            : base(message)
        {
        }

        public SolvaTraException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
