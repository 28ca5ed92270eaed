/*
 * Shows a modal list of the configured accounts with their name and type. Service provider
 * accounts also show the connection state of their matching provider. The list is rebuilt from
 * freshly reloaded configuration on every call, and the form is disposed when it closes.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Context;

namespace CommonUI.Misc
{
    /// <summary>
    /// Shows the configured accounts, a service provider account with its connection state (the social networks'
    /// providers are not at hand here, so their accounts show none).
    /// </summary>
    public static class AccountsController
    {
        public static void ShowAccounts(IWin32Window owner)
        {
            // Reloads first so accounts added or removed since the last read are listed.
            AccountsConfigManager.Reload();
            // Without a context there is no providers manager, and every service provider account
            // then shows as not connected.
            var manager = SolvaTraContext.Context != null ? SolvaTraContext.Context.ProvidersManager : null;
            using (var form = new Form())
            {
                form.Text = "Accounts";
                form.Font = RenderUtils.Segoe9;
                form.ClientSize = HiDpiUtils.ScaleValue(new Size(420, 220));
                // Centres on the owner when one is given, otherwise on the screen.
                form.StartPosition = owner != null ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen;
                form.ShowInTaskbar = false;
                form.MinimizeBox = false;
                var list = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true };
                list.Columns.Add("Account", HiDpiUtils.ScaleValue(180));
                list.Columns.Add("Type", HiDpiUtils.ScaleValue(100));
                list.Columns.Add("State", HiDpiUtils.ScaleValue(120));
                foreach (var account in AccountsConfigManager.GetAccounts())
                {
                    // Only service provider accounts are looked up, by their unique id. An id with
                    // no provider gives "Not connected", and other account types get an empty
                    // state.
                    var provider = manager != null && account.AccountType == AccountType.Minevio ? manager.GetProviderById(account.UniqueId) : null;
                    var state = provider != null ? provider.ConnectionState.ToString() : account.AccountType == AccountType.Minevio ? "Not connected" : string.Empty;
                    // Falls back to the unique id when the account has no user name.
                    list.Items.Add(new ListViewItem(new[] { account.UserName ?? account.UniqueId, account.AccountType.ToString(), state }));
                }
                var close = new Button { Text = "Close", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
                form.Controls.Add(list);
                form.Controls.Add(close);
                // The one Close button is both accept and cancel, so Enter and Esc both close the
                // list.
                form.AcceptButton = close;
                form.CancelButton = close;
                form.ShowDialog(owner);
            }
        }
    }
}
