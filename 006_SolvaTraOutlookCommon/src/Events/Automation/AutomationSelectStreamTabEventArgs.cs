/*
 * Carries a tab index for an automation event; the constructor stores it without checking, so
 * negative or out-of-range values pass through.
 */
using SolvaTra.Common.Context;

namespace SolvaTra.Outlook.Common.Events.Automation
{
    public class AutomationSelectStreamTabEventArgs : SolvaTraContextEventArgs
    {
        public int TabIndex { get; private set; }

        public AutomationSelectStreamTabEventArgs(int tabIndex)
        {
            TabIndex = tabIndex;
        }
    }
}
