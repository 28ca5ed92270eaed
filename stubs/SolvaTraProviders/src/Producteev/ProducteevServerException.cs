// Stand-in for the Producteev service's error answer: the HTTP-like status code of a failed request.
using System;

namespace SolvaTra.Providers.Producteev
{
    public class ProducteevServerException : Exception
    {
        public ProducteevServerException(int errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }
    }
}
