/*
 * Context event arguments reporting a change in read count for one provider. The change is a
 * signed int delta, not a total.
 */
using SolvaTra.Common.Context;

namespace SolvaTra.Outlook.Common.Events
{
    public sealed class StreamReadChangedEventArgs : SolvaTraContextEventArgs
    {
        public string ProviderId { get; private set; }
        public int ReadCountChange { get; private set; }

        public StreamReadChangedEventArgs(string providerId, int readCountChange)
            : base()
        {
            ProviderId = providerId;
            ReadCountChange = readCountChange;
        }

        protected override string GetArgsString()
        {
            // For example, provider "abc" with a change of -3 prints "Provider: abc, CountChange:
            // -3".
            return string.Format("Provider: {0}, CountChange: {1}",
                                 ProviderId, ReadCountChange);
        }
    }
}
