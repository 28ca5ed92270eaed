/*
 * Keeps a selected service provider in step with a drop-down list and lets listeners veto a
 * change. UpdateData refills the list with the _updating flag set, so its own index changes raise
 * no events, and it sets _selectedProvider directly. After that, each change the user makes runs
 * OnSelectedIndexChanged. That handler asks SelectedProviderChanging first, then either restores
 * the previous item or stores the new provider and raises SelectedProviderChanged. OnLayout places
 * the list at the right and gives the message the remaining width.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SolvaTra.Common.Interfaces;

namespace CommonUI.ProviderSelect
{
    /// <summary>
    /// Chooses the service provider account to work with: a message and a list of the accounts.
    /// SelectedProviderChanging may cancel a change (the choice goes back); SelectedProviderChanged follows an accepted one.
    /// </summary>
    [DesignerCategory("")]
    public class ProviderSelectControl : Control
    {
        private readonly Label _messageLabel;
        private readonly ComboBox _providersComboBox;
        /// <summary>
        /// The accepted choice; while a change is being asked about it still holds the old
        /// provider, which lets a cancelled change find its way back.
        /// </summary>
        private IMinevioServiceProvider _selectedProvider;
        /// <summary>
        /// True while the code itself changes the selection, so OnSelectedIndexChanged ignores
        /// those changes.
        /// </summary>
        private bool _updating;

        public ProviderSelectControl()
        {
            _messageLabel = new Label { AutoSize = false, Font = RenderUtils.Segoe9, ForeColor = RenderUtils.BlackColor, TextAlign = ContentAlignment.MiddleLeft };
            _providersComboBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Font = RenderUtils.Segoe9 };
            _providersComboBox.SelectedIndexChanged += OnSelectedIndexChanged;
            Controls.Add(_messageLabel);
            Controls.Add(_providersComboBox);
        }

        public event CancelEventHandler SelectedProviderChanging;

        public event Action<IMinevioServiceProvider> SelectedProviderChanged;

        public IMinevioServiceProvider SelectedProvider
        {
            get { return _selectedProvider; }
        }

        /// <summary>
        /// Shows the accounts (the first chosen) and the message (none when null).
        /// </summary>
        public void UpdateData(string messageText, IEnumerable<IMinevioServiceProvider> providers)
        {
            _updating = true;
            // The finally clears the flag even if filling the list throws, so later user changes
            // still raise events.
            try
            {
                _messageLabel.Text = messageText ?? string.Empty;
                _messageLabel.Visible = !string.IsNullOrEmpty(messageText);
                _providersComboBox.Items.Clear();
                foreach (var provider in providers ?? Enumerable.Empty<IMinevioServiceProvider>())
                {
                    _providersComboBox.Items.Add(new ProviderItem(provider));
                }
                // With one account or none there is nothing to choose, so the list is disabled.
                _providersComboBox.Enabled = _providersComboBox.Items.Count > 1;
                _providersComboBox.SelectedIndex = _providersComboBox.Items.Count > 0 ? 0 : -1;
                // Set directly, so neither event fires for the first account chosen here.
                _selectedProvider = _providersComboBox.Items.Count > 0 ? ((ProviderItem)_providersComboBox.Items[0]).Provider : null;
            }
            finally
            {
                _updating = false;
            }
            PerformLayout();
        }

        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            if (_updating)
            {
                return;
            }
            var item = _providersComboBox.SelectedItem as ProviderItem;
            var provider = item != null ? item.Provider : null;
            // Choosing the account that is already selected does nothing and asks no one.
            if (provider == _selectedProvider)
            {
                return;
            }
            var args = new CancelEventArgs();
            // Any handler may set Cancel; without handlers the change is always accepted.
            if (SelectedProviderChanging != null)
            {
                SelectedProviderChanging(this, args);
            }
            if (args.Cancel)
            {
                // The old item is restored with the flag set so the restore does not re-enter this
                // handler; if no item holds the old provider, the selection becomes empty.
                _updating = true;
                _providersComboBox.SelectedItem = _providersComboBox.Items.Cast<ProviderItem>().FirstOrDefault(i => i.Provider == _selectedProvider);
                _updating = false;
                return;
            }
            _selectedProvider = provider;
            if (SelectedProviderChanged != null)
            {
                SelectedProviderChanged(provider);
            }
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            var margin = HiDpiUtils.ScaleValue(4);
            // At 100% scaling a control 300 wide gets a list 150 wide, half its width, while one
            // 600 wide keeps the list at 220.
            var comboWidth = Math.Min(HiDpiUtils.ScaleValue(220), Width / 2);
            _providersComboBox.SetBounds(Width - comboWidth - margin, (Height - _providersComboBox.Height) / 2, comboWidth, _providersComboBox.Height);
            // The message runs from the left margin to a margin before the list and is at least 1
            // wide.
            _messageLabel.SetBounds(margin, 0, Math.Max(1, _providersComboBox.Left - 2 * margin), Height);
        }

        private sealed class ProviderItem
        {
            public ProviderItem(IMinevioServiceProvider provider)
            {
                Provider = provider;
            }

            public IMinevioServiceProvider Provider { get; private set; }

            public override string ToString()
            {
                // The list shows the display name, else the account name, else the unique id.
                return Provider.DisplayName ?? Provider.AccountName ?? Provider.UniqueId;
            }
        }
    }
}
