/*
 * Event arguments for a pending change of an explorer's super search state, holding the requested
 * value and the sender handle; it is the only class here deriving from
 * SolvaTraCancelableContextEventArgs. Log text reads "Active: True" or "Active: False".
 */
using SolvaTra.Common.Context;
using System;

namespace SolvaTra.Outlook.Common.Events
{
    public sealed class SuperSearchActiveChangingEventArgs : SolvaTraCancelableContextEventArgs
    {
        #region Constructors
        public SuperSearchActiveChangingEventArgs(bool active, IntPtr explorerId)
        {
            SuperSearchActive = active;
            SenderExplorerId = explorerId;
        }
        #endregion
        #region Overridden methods

        protected override string GetArgsString()
        {
            return "Active: " + SuperSearchActive.ToString();
        }
        #endregion
        #region Properties

        public bool SuperSearchActive { get; private set; }
        #endregion
    }
}
