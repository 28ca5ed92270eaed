/*
 * Carries no data of its own; unlike the other classes here, it is not sealed.
 */
using SolvaTra.Common.Context;

namespace SolvaTra.Outlook.Common.Events
{
    public class ToggleDisableAddinEventArgs : SolvaTraContextEventArgs
    {
        public ToggleDisableAddinEventArgs()
            : base()
        {
        }
    }
}
