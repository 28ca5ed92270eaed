using System;

namespace SolvaTra.Common.Context
{
    /// <summary>
    /// Base of the messages sent over the context's event bus. Guid ties an event to the operation
    /// that started it; an event made without one starts a new operation.
    /// </summary>
    public class SolvaTraContextEventArgs : EventArgs
    {
        public SolvaTraContextEventArgs()
        {
            Guid = Guid.NewGuid();
        }

        public SolvaTraContextEventArgs(Guid guid)
        {
            Guid = guid;
        }

        public IntPtr SenderExplorerId { get; set; }

        public Guid Guid { get; private set; }

        protected virtual string GetArgsString()
        {
            return string.Empty;
        }

        public override string ToString()
        {
            return string.Format("{0} [0x{1}] [{2}] {3}", GetType().Name, SenderExplorerId.ToString("x"), Guid, GetArgsString());
        }
    }
}
