/*
 * Event with no data, raised by the close-JView keyboard shortcut.
 */
using SolvaTra.Common.Context;

namespace EltaRel.Components.Automation.Events
{
    internal class AutomationCloseJViewEventArgs : SolvaTraContextEventArgs
    {
    }
}
