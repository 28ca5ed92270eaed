/*
 * Context event arguments carrying a single enabled flag, with no cancel support. GetArgsString
 * renders the flag as "Enable: True" or "Enable: False".
 */
using SolvaTra.Common.Context;

namespace SolvaTra.Outlook.Common.Events
{
    public sealed class SuperSearchEnableChangedEventArgs : SolvaTraContextEventArgs
    {
        public bool Enabled { get; private set; }

        public SuperSearchEnableChangedEventArgs(bool enabled) : base()
        {
            Enabled = enabled;
        }

        protected override string GetArgsString()
        {
            return "Enable: " + Enabled;
        }
    }
}
