/*
 * Event carrying an action name; the automation shortcuts raise it with "help", "about" or
 * "report".
 */
using SolvaTra.Common.Context;

namespace EltaRel.Components.Automation.Events
{
    internal class AutomationHelpAndOptionsEventArgs : SolvaTraContextEventArgs
    {
        public string ActionName { get; private set; }

        public AutomationHelpAndOptionsEventArgs(string actionName)
        {
            ActionName = actionName;
        }
    }
}
