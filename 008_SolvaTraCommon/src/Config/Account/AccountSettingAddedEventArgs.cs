/*
 * Event data naming an account that Reload found newly present in the accounts file.
 */
using System;

namespace SolvaTra.Common.Config.Account
{
    public sealed class AccountSettingAddedEventArgs : EventArgs
    {
        public AccountSettingAddedEventArgs(AccountSettings account)
        {
            Account = account;
        }

        public AccountSettings Account { get; private set; }
    }
}
