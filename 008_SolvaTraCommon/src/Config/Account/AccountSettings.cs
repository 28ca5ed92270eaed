/*
 * One account read from Accounts.xml. Its type and id are fixed when it is created, and the user
 * name is filled in afterwards from the file's "user" attribute.
 */
namespace SolvaTra.Common.Config.Account
{
    /// <summary>
    /// One account of the user, as written in Accounts.xml.
    /// </summary>
    public class AccountSettings
    {
        public AccountSettings(AccountType accountType, string uniqueId)
        {
            AccountType = accountType;
            UniqueId = uniqueId;
        }

        public AccountType AccountType { get; private set; }

        /// <summary>
        /// Reload compares only this value to decide whether an account was added or deleted.
        /// </summary>
        public string UniqueId { get; private set; }

        public string UserName { get; set; }

        public override string ToString()
        {
            return string.Format("{0} [{1}]", AccountType, UniqueId);
        }
    }
}
