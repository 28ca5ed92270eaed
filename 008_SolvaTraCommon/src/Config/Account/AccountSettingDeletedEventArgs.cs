/*
 * Event data naming an account that Reload found gone from the accounts file since the last read.
 */
using System;

namespace SolvaTra.Common.Config.Account
{
    public sealed class AccountSettingDeletedEventArgs : EventArgs
    {
        public AccountSettingDeletedEventArgs(AccountSettings account)
        {
            Account = account;
        }

        public AccountSettings Account { get; private set; }
    }
}
