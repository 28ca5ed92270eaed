/*
 * Exception type carrying a message and, optionally, the underlying cause. It derives from
 * SolvaTraException, so code that catches that base type catches this one too.
 */
using System;

namespace SolvaTra.Common.Exceptions
{
    /// <summary>
    /// The service refused the account's credentials.
    /// </summary>
    public class CredentialsNotValidException : SolvaTraException
    {
        public CredentialsNotValidException(string message)
            : base(message)
        {
        }

        public CredentialsNotValidException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
