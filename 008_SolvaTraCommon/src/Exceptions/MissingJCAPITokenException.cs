using System;

namespace SolvaTra.Common.Exceptions
{
    /// <summary>
    /// The account has no access token for the service yet.
    /// </summary>
    public class MissingJCAPITokenException : SolvaTraException
    {
        public MissingJCAPITokenException(string message)
            : base(message)
        {
        }

        public MissingJCAPITokenException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
