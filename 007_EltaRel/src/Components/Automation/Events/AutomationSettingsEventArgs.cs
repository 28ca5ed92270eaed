/*
 * Event with no data, raised by the open-settings keyboard shortcut.
 */
using SolvaTra.Common.Context;

namespace EltaRel.Components.Automation.Events
{
    internal class AutomationSettingsEventArgs : SolvaTraContextEventArgs
    {
    }
}
