/*
 * Carries an optional SocialDataTypes value for an automation event; a null value is accepted and
 * stored unchanged, with no check in the constructor.
 */
using SolvaTra.Common.Context;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Outlook.Common.Events.Automation
{
    public class AutomationSelectSearchFilterEventArgs : SolvaTraContextEventArgs
    {
        public SocialDataTypes? SocialDataType { get; private set; }

        public AutomationSelectSearchFilterEventArgs(SocialDataTypes? socialDataType)
        {
            SocialDataType = socialDataType;
        }
    }
}
