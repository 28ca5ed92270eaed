/*
 * Adds nothing to SolvaTraContextEventArgs; the event type alone distinguishes this automation
 * request.
 */
using SolvaTra.Common.Context;

namespace SolvaTra.Outlook.Common.Events.Automation
{
    public class AutomationOpenSocialDropDownEventArgs : SolvaTraContextEventArgs
    {
        public AutomationOpenSocialDropDownEventArgs()
        {
        }
    }
}
