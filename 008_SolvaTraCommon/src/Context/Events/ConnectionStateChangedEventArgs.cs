/*
 * Event data for an account's connection moving from one state to another. GetArgsString shows the
 * account as "type [id]" and the change as "old -> new", so each transition is logged on one line.
 */
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Enums;

namespace SolvaTra.Common.Context.Events
{
    public class ConnectionStateChangedEventArgs : SolvaTraContextEventArgs
    {
        public ConnectionStateChangedEventArgs(AccountSettings account, ConnectionState oldState, ConnectionState newState)
        {
            Account = account;
            OldState = oldState;
            NewState = newState;
        }

        public AccountSettings Account { get; private set; }

        public ConnectionState OldState { get; private set; }

        public ConnectionState NewState { get; private set; }

        protected override string GetArgsString()
        {
            return string.Format("Account: {0}, {1} -> {2}", Account, OldState, NewState);
        }
    }
}
