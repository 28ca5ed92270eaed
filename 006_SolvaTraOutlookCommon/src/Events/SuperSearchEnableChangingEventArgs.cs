/*
 * Cancelable context event arguments carrying the proposed enabled flag; the cancelable base class
 * lets a handler veto it.
 */
using SolvaTra.Common.Context;

namespace SolvaTra.Outlook.Common.Events
{
    public sealed class SuperSearchEnableChangingEventArgs : SolvaTraCancelableContextEventArgs
    {
        public bool Enabled { get; private set; }

        public SuperSearchEnableChangingEventArgs(bool enabled) : base()
        {
            Enabled = enabled;
        }

        protected override string GetArgsString()
        {
            // Prints "Enabled: True" or "Enabled: False".
            return "Enabled: " + Enabled;
        }
    }
}
