/*
 * Event arguments reporting that an explorer's super search state was turned on or off; unlike
 * SuperSearchActiveChangingEventArgs, it derives from the non-cancelable SolvaTraContextEventArgs
 * base, and no operation guid is set.
 */
using SolvaTra.Common.Context;
using System;

namespace SolvaTra.Outlook.Common.Events
{
    public sealed class SuperSearchActiveChangedEventArgs : SolvaTraContextEventArgs
    {
        #region Constructors
        public SuperSearchActiveChangedEventArgs(bool active, IntPtr explorerId)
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
