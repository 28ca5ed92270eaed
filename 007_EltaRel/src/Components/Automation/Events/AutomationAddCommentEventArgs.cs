/*
 * Event with no data, raised by the focus-comment-box keyboard shortcut.
 */
using SolvaTra.Common.Context;

namespace EltaRel.Components.Automation.Events
{
    internal class AutomationAddCommentEventArgs : SolvaTraContextEventArgs
    {
    }
}
