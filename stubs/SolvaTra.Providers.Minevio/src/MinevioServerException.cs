// Stand-in for the collaboration server's error answer: its error code (4035 not found, 4005 restricted, 4000 bad request).
using System;

namespace SolvaTra.Providers.Minevio
{
    public class MinevioServerException : Exception
    {
        public MinevioServerException(int errorCode, string message)
            : base(message)
        {
            ErrorCode = errorCode;
        }

        public int ErrorCode { get; private set; }
    }
}
