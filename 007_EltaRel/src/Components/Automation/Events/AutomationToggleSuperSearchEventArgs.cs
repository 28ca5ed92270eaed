/*
 * Event with no data, raised by the toggle-search-hierarchy keyboard shortcut.
 */
using SolvaTra.Common.Context;

namespace EltaRel.Components.Automation.Events
{
    internal class AutomationToggleSuperSearchEventArgs : SolvaTraContextEventArgs
    {
    }
}
