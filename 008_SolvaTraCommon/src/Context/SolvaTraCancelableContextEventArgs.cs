/*
 * Event data that handlers can mark with Cancel. The optional guid is passed on to the base
 * constructor.
 */
using System;

namespace SolvaTra.Common.Context
{
    public class SolvaTraCancelableContextEventArgs : SolvaTraContextEventArgs
    {
        public SolvaTraCancelableContextEventArgs()
        {
        }

        public SolvaTraCancelableContextEventArgs(Guid guid)
            : base(guid)
        {
        }

        public bool Cancel { get; set; }
    }
}
