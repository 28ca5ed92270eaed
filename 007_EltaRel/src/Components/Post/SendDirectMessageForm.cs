/*
 * Dialog for composing and sending a direct message: the user picks an account, enters recipients
 * in a people box and writes text that can carry at-mentions. Switching accounts clears recipients
 * and mentions after an optional warning, because both were resolved through the previous account.
 * Controls are placed by hand in OnLayout, and OnPaintBackground draws the frame around them from
 * the same GetBoxRectangle. Closing a form with content, by the user or during mail client
 * shutdown, asks once for confirmation. Send validates the input and closes with OK only after the
 * message went out.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using CommonUI;
using CommonUI.AutoComplete;
using CommonUI.LightUi;
using SolvaTra.Common.Exceptions;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Strings;
using SolvaTra.Providers.Minevio;
using CommonUI.Misc;
using EltaRel.Properties;
using MessageBox = CommonUI.MessageBox;

namespace EltaRel.Components.Post
{
    [System.ComponentModel.DesignerCategory("")]
    public sealed class SendDirectMessageForm : Form
    {
        private static readonly SolvaTra.Common.Logging.ILog _log = SolvaTra.Common.Logging.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        public static readonly Version DirectMessageVersionSupported = new Version(5, 0, 1, 0);
        private readonly CommonUI.ProviderSelect.ProviderSelectControl _providerSelect;
        private readonly LightLabel _toLabel;
        private readonly PeoplePlacesTextBox _toTextBox;
        private readonly LightLabel _messageLabel;
        private readonly TextBoxWithAtMention _txtWithAtMentions;
        private readonly Button _sendButton;
        private readonly Button _cancelButton;
        private readonly Button _atMentionButton;
        private readonly ToolTip _toolTip;
        /// <summary>
        /// Last seen height of the recipients box. OnPostToTextBoxResize compares against it so
        /// that layout and repaint run only when the height changes, not on width changes.
        /// </summary>
        private int _toTextBoxLastHeight;
        /// <summary>
        /// Set when the user has already agreed to close while the mail client was shutting down.
        /// </summary>
        private bool _closeConfirmed;

        public SendDirectMessageForm()
        {
            DoubleBuffered = true;
            ResizeRedraw = true;
            // Layout stays suspended while controls are added. ResumeLayout(false) followed by
            // PerformLayout then runs OnLayout once with every control in place.
            SuspendLayout();

            _toolTip = new ToolTip();

            // ProviderSelectControl
            _providerSelect = new CommonUI.ProviderSelect.ProviderSelectControl();
            // Changing can veto a switch; Changed then resets both editors for the new account.
            _providerSelect.SelectedProviderChanging += OnProviderControlChanging;
            _providerSelect.SelectedProviderChanged += OnProviderControlChanged;
            Controls.Add(_providerSelect);

            // To label
            _toLabel = new LightLabel(this, OStrings.O_Post_DirectMessage_Form_To_Label, RenderUtils.Segoe8, RenderUtils.BlackColor, false);

            // To TextBox
            _toTextBox = new PeoplePlacesTextBox
            {
                InfoText = null,
                MaxLinesCount = 3,
                MinimumSize = new System.Drawing.Size(50, 18),
                Padding = new Padding(0, 0, 0, 2),
                SearchMode = PeoplePlacesSearchMode.Peoples
            };
            Controls.Add(_toTextBox);

            // message label
            _messageLabel = new LightLabel(this, OStrings.O_Post_DirectMessage_Form_Message_Label, RenderUtils.Segoe8, RenderUtils.BlackColor, false);

            // Text box of user message
            _txtWithAtMentions = new TextBoxWithAtMention
            {
                AcceptsReturn = true,
                Multiline = true,
                ScrollBars = ScrollBars.Vertical,
                BorderStyle = BorderStyle.None,
                AtMentionButton = _atMentionButton,
                ParentToolTip = _toolTip
            };
            Controls.Add(_txtWithAtMentions);

            // Cancel button
            _cancelButton = new Button
            {
                AutoSize = true,
                Padding = new Padding(HiDpiUtils.ScaleValue(5), 0, HiDpiUtils.ScaleValue(5), 0),
                MinimumSize = HiDpiUtils.ScaleValue(new System.Drawing.Size(75, 0)),
                DialogResult = DialogResult.Cancel,
                Text = GStrings.G_Cancel
            };
            Controls.Add(_cancelButton);

            // Send button
            _sendButton = new Button
            {
                AutoSize = true,
                Padding = _cancelButton.Padding,
                MinimumSize = _cancelButton.MinimumSize,
                Text = OStrings.O_Post_DirectMessage_Form_Post_Button
            };
            Controls.Add(_sendButton);

            // At mention button
            _atMentionButton = new Button
            {
                BackgroundImage = CommonUI.Properties.CachedResources.AtMention,
                BackgroundImageLayout = ImageLayout.Zoom,
                Size = new System.Drawing.Size(_cancelButton.Height, _cancelButton.Height),
                TabStop = false
            };
            Controls.Add(_atMentionButton);

            // Form
            AutoScaleMode = AutoScaleMode.None;
            Font = RenderUtils.Segoe8;
            // Escape presses the cancel button, whose handler calls Close, so OnClosing runs the
            // unsent-content check.
            CancelButton = _cancelButton;
            ClientSize = HiDpiUtils.ScaleValue(new System.Drawing.Size(559, 415));
            Icon = CachedResources.Icon_DirectMessage;
            MaximizeBox = false;
            MinimumSize = HiDpiUtils.ScaleValue(new System.Drawing.Size(450, 300));
            SizeGripStyle = SizeGripStyle.Hide;
            StartPosition = FormStartPosition.CenterScreen;
            Text = OStrings.O_Post_DirectMessage_Form_Title;

            ResumeLayout(false);
            PerformLayout();

            // Runs after both text boxes exist, because it passes the selected provider to them.
            InitProviders();

            // Tab order
            _toTextBox.TabIndex = 0;
            _txtWithAtMentions.TabIndex = 1;
            _sendButton.TabIndex = 2;
            _cancelButton.TabIndex = 3;
            _providerSelect.TabIndex = 4;

            _toTextBox.Resize += OnPostToTextBoxResize;
            _atMentionButton.Click += OnAddAtMentionButtonClick;

            // Events
            _sendButton.Click += OnSendClicked;
            _cancelButton.Click += OnCancelButtonClick;

            // Lets the form ask about unsent content when the mail client shuts down; OnClosing
            // detaches this handler once a close goes through.
            OutlookContext.Context.GetEventHolder<OutlookClosingEventArgs>().Event += OnOutlookClosingEvent;
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _toolTip.SafeDispose();
            }
            base.Dispose(disposing);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // No question is asked after a successful send (DialogResult OK) or when
            // OnOutlookClosingEvent already got the user's consent.
            if (DialogResult != DialogResult.OK && !_closeConfirmed)
            {
                e.Cancel = CheckClosing(e.Cancel);
            }

            // While the form stays open the shutdown handler stays attached, so a later shutdown
            // can still ask.
            if (!e.Cancel)
            {
                OutlookContext.Context.GetEventHolder<OutlookClosingEventArgs>().Event -= OnOutlookClosingEvent;
            }
        }

        private void OnOutlookClosingEvent(object sender, OutlookClosingEventArgs e)
        {
            // If an earlier listener already cancelled the shutdown, the flag passes through and
            // no question is shown.
            e.Cancel = CheckClosing(e.Cancel);

            if (!e.Cancel)
            {
                // Close
                _closeConfirmed = true;
                // Setting DialogResult and the flag before Close makes OnClosing skip a second
                // question.
                DialogResult = DialogResult.Cancel;
                Close();
            }
        }

        private void OnProviderControlChanging(object sender, System.ComponentModel.CancelEventArgs e)
        {
            bool needToWarnUser = false;
            // The question opens the message. Each kind of content the switch would clear adds its
            // own warning line below it.
            var warningMessageBuilder = new System.Text.StringBuilder(GStrings.SwitchAccountsQuestion);

            // check editors data validity
            warningMessageBuilder.AppendLine();
            if (_toTextBox.Items.Any()) // to textBox
            {
                warningMessageBuilder.AppendLine(OStrings.Post_ParticipantsClearedWarning);
                needToWarnUser = true;
            }

            if (_txtWithAtMentions.HasMentions())
            {
                warningMessageBuilder.AppendLine(OStrings.Post_MentionsLostWarning);
                needToWarnUser = true;
            }

            // With no recipients and no mentions, the switch goes through silently. Otherwise No
            // sets Cancel and keeps the current account.
            if (needToWarnUser)
            {
                e.Cancel = !MessageBox.ShowQuestionYesNo(warningMessageBuilder.ToString());
            }
        }

        private void OnSendClicked(object sender, System.EventArgs e)
        {
            Send(_txtWithAtMentions.GetTextWithAtMentions());
        }

        private void OnProviderControlChanged(SolvaTra.Common.Interfaces.IMinevioServiceProvider provider)
        {
            // Recipients and mentions are cleared before the new provider is set, since they were
            // resolved through the previous account.
            _toTextBox.ClearItems();
            _toTextBox.ServiceProvider = provider;

            _txtWithAtMentions.ClearAtMentions();
            _txtWithAtMentions.ServiceProvider = provider;
        }

        private void OnAddAtMentionButtonClick(object sender, EventArgs e)
        {
            _txtWithAtMentions.AddAtMention();
        }

        private void OnCancelButtonClick(object sender, System.EventArgs e)
        {
            Close();
        }

        private void OnPostToTextBoxResize(object sender, System.EventArgs e)
        {
            if (_toTextBox.Height != _toTextBoxLastHeight)
            {
                _toTextBoxLastHeight = _toTextBox.Height;
                PerformLayout();
                Invalidate();
            }
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);

            // Fills the box white and draws dark gray frames around the box, just outside the
            // recipients box, and two pixels outside the message box, which has no border of its
            // own.
            System.Drawing.Rectangle boxRectangle = GetBoxRectangle();
            System.Drawing.Pen pen = System.Drawing.Pens.DarkGray;
            e.Graphics.FillRectangle(System.Drawing.Brushes.White, boxRectangle);
            e.Graphics.DrawRectangle(pen, boxRectangle);

            Control ctrl = _toTextBox;
            e.Graphics.DrawRectangle(pen, ctrl.Left - 1, ctrl.Top - 1, ctrl.Width + 2, ctrl.Height + 2);

            ctrl = _txtWithAtMentions;
            e.Graphics.DrawRectangle(pen, ctrl.Left - 2, ctrl.Top - 2, ctrl.Width + 3, ctrl.Height + 3);
        }

        private System.Drawing.Rectangle GetBoxRectangle()
        {
            // The box runs from 7 scaled pixels below the account selector to 7 above the buttons,
            // with 6 pixel side margins. At unchanged scale and a 559 wide client, its width is
            // 559 - 12 - 1 = 546. The -1 keeps the right edge drawn by DrawRectangle inside the
            // client area.
            int top = _providerSelect.Bottom + HiDpiUtils.ScaleValue(7);
            return new System.Drawing.Rectangle(HiDpiUtils.ScaleValue(6), top,
                                ClientRectangle.Width - HiDpiUtils.ScaleValue(6) * 2 - 1,
                                _cancelButton.Top - HiDpiUtils.ScaleValue(7) - top - 1);
        }

        protected override void OnLayout(LayoutEventArgs args)
        {
            base.OnLayout(args);

            // Update control positions

            System.Drawing.Rectangle boxRectangle = GetBoxRectangle();

            // The selector is sized first because GetBoxRectangle reads its Bottom.
            _providerSelect.Size = new System.Drawing.Size(ClientRectangle.Width, HiDpiUtils.ScaleValue(38));

            _toLabel.Top = boxRectangle.Top + HiDpiUtils.ScaleValue(7);
            _toLabel.Left = boxRectangle.Left + HiDpiUtils.ScaleValue(12);

            _toTextBox.Top = _toLabel.Bottom + HiDpiUtils.ScaleValue(4);
            _toTextBox.Left = _toLabel.Left + 3;
            // Subtracting the left offset twice mirrors it as the right margin. At unchanged
            // scale, Left is 6 + 12 + 3 = 21, so a 559 wide client gives 559 - 21 - 21 - 1 = 516.
            _toTextBox.Width = ClientRectangle.Width - _toTextBox.Left - _toTextBox.Left - 1;

            _messageLabel.Top = _toTextBox.Bottom + HiDpiUtils.ScaleValue(7);
            _messageLabel.Left = _toLabel.Left;

            // Cancel sits 7 scaled pixels above the bottom at the right margin. Send goes left of
            // it, 11 scaled pixels apart, measured by its preferred width.
            _cancelButton.Top = ClientRectangle.Height - _cancelButton.Height - HiDpiUtils.ScaleValue(7);
            _cancelButton.Left = ClientRectangle.Width - HiDpiUtils.ScaleValue(6) - _cancelButton.Width;

            _sendButton.Top = _cancelButton.Top;
            _sendButton.Left = _cancelButton.Left - _sendButton.PreferredSize.Width - HiDpiUtils.ScaleValue(11);

            _atMentionButton.Top = _cancelButton.Top;
            _atMentionButton.Left = boxRectangle.Left;

            // Recomputed because the first call used the cancel button's old Top, and the message
            // box height depends on the new box bottom.
            boxRectangle = GetBoxRectangle();
            _txtWithAtMentions.Top = _messageLabel.Bottom + HiDpiUtils.ScaleValue(7);
            _txtWithAtMentions.Left = _toTextBox.Left + 1;
            _txtWithAtMentions.Width = _toTextBox.Width - 1;
            _txtWithAtMentions.Height = boxRectangle.Bottom - _txtWithAtMentions.Top - HiDpiUtils.ScaleValue(12);
        }

        private void InitProviders()
        {
            var providers = OutlookContext.Context.ProvidersManager.GetProviders(false);
            // The selector shows its prompt text only when there is more than one account to
            // choose from.
            _providerSelect.UpdateData((providers.Length > 1 ? GStrings.ProviderSelectControl_MessageText : null), providers);

            // Called directly so the text boxes receive the initially selected provider.
            OnProviderControlChanged(_providerSelect.SelectedProvider);
        }

        private bool CheckClosing(bool cancel)
        {
            // An already set cancel flag, or a form with no content, passes through unchanged.
            // Otherwise the user picks Close (1) or Cancel (0): 0 cancels, and any other result
            // lets the close proceed.
            if (!cancel && !IsEmpty())
            {
                BringToFront();
                
                if (MessageBox.ShowQuestion(OStrings.O_Post_DirectMessage_Form_Cancel_AreYouSureMessage, new System.Collections.Generic.Dictionary<int, string>
                                                                        {
                                                                            {1, GStrings.G_Close},
                                                                            {0, GStrings.G_Cancel},
                                                                        }) == 0)
                {
                    cancel = true;
                }
            }

            return cancel;
        }

        private bool IsEmpty()
        {
            // A null item list counts as no recipients. The form is empty only with no recipients
            // and no message text.
            if (_toTextBox.Items != null)
            {
                if (_toTextBox.Items.Any())
                    return false;
            }

            if (!string.IsNullOrEmpty(_txtWithAtMentions.GetTextWithAtMentions()))
                return false;

            return true;
        }

        /// <summary>
        /// Checks in order that there are recipients, that the message is not empty, that no stray
        /// recipient text is left, and that mentioned non-recipients are confirmed. It stops at the
        /// first failure and leaves the form open.
        /// </summary>
        private void Send(string message)
        {
            // Validate
            if (_toTextBox.Items.IsNullOrEmpty() &&
                string.IsNullOrEmpty(_toTextBox.Text))
            {
                MessageBox.ShowErrorOk(OStrings.O_Post_DirectMessage_Form_Error_NoRecipients);
                return;
            }

            if (string.IsNullOrEmpty(message))
            {
                MessageBox.ShowErrorOk(OStrings.O_Post_DirectMessage_Form_Error_EmptyMessage);
                return;
            }

            // Validate to people
            if (!string.IsNullOrEmpty(_toTextBox.Text))
            {
                // Any text left in the recipients box besides its items is reported as invalid,
                // and focus moves back to that box.
                MessageBox.ShowErrorOk(OStrings.O_Post_DirectMessage_Form_Error_InvalidRecipients, _toTextBox.Text);
                _toTextBox.Focus();
                return;
            }

            // Mentioned usernames are matched against recipient Names. For example, mentioning two
            // users of whom one is a recipient leaves only the other, listed comma-separated in
            // the question; No returns focus to the message.
            var mentionedUsers = _txtWithAtMentions.GetMentionedUsernames().ToList().Where(mentionedUser => !_toTextBox.Items.Any(to => to.Name == mentionedUser)).ToList();
            if (mentionedUsers.Any())
            {
                if (!MessageBox.ShowQuestionYesNo(OStrings.O_Post_DirectMessage_Form_Cofirm_Send_NonParticipant_Mentioned, string.Join(",", mentionedUsers)))
                {
                    _txtWithAtMentions.Focus();
                    return;
                }
            }

            // The send runs under a wait form with the recipient Ids; the returned exception is
            // null when the call succeeded.
            var provider = _providerSelect.SelectedProvider;

            // Message sending
            var ex = WaitFormHandler.RunWithWaitForm(OStrings.O_Post_DirectMessage_Form_Wait_Label, () => provider.ContentService.SendDirectMessage(_toTextBox.Items.Select(c => c.Id).ToArray(), message));
            if (ex == null)
            {
                _log.Info("Send direct message finished successfully.");

                // DialogResult OK makes OnClosing close without the unsent-content question.
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                // On failure the form stays open with its content, so the user can try again.
                _log.Error("Error sending direct message.", ex);

                // SolvaTraException messages are shown on their own. Any other exception gets a
                // generic prefix in front of its message.
                if (ex is SolvaTraException)
                {
                    MessageBox.ShowErrorOk(ex.Message);
                }
                else
                {
                    MessageBox.ShowErrorOk(OStrings.Post_DirectMessageNotSent + System.Environment.NewLine + ex.Message);
                }
            }
        }
    }
}
