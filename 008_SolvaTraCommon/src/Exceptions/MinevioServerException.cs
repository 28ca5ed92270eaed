namespace SolvaTra.Common.Exceptions
{
    /// <summary>
    /// An error answer of a service provider's server, with its error code (4035 not found, 4005 restricted, 4000 bad request, 503 unavailable).
    /// </summary>
    public class MinevioServerException : SolvaTraException
    {
        public MinevioServerException(int errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }
    }
}
