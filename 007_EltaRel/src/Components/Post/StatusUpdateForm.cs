/*
 * Runs a dialog for writing a status update with @mentions and posting it through a selected
 * service provider to a chosen location. The constructor builds and wires every control, and
 * OnLayout places them: the provider strip at the top, a bottom row laid out right to left from
 * the close button, and the text box filling the space between. Typing counts characters and
 * blocks posting above the limit. Switching provider clears mentions after confirmation. Closing,
 * by the user or by the host's closing event, asks before discarding non-empty text. Post
 * validates input, runs the service call under a wait form and reports errors by exception type.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using CommonUI;
using CommonUI.Misc;
using CommonUI.ProviderSelect;
using SolvaTra.Common.Exceptions;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Strings;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using System.Linq;
using EltaRel.Properties;
using MessageBox = CommonUI.MessageBox;

namespace EltaRel.Components.Post
{
    [DesignerCategory("")]
    public sealed class StatusUpdateForm : Form
    {
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ProviderSelectControl _providerSelect;
        private readonly Button _closeButton;
        private readonly Button _postButton;
        private readonly TextBoxWithAtMention _txtWithAtMentions;
        private readonly Button _atMentionButton;
        private readonly System.Windows.Forms.ToolTip _toolTip;
        private readonly Label _charsOverLabel;
        private readonly StatusUpdatePostToLocation _postToLocation;
        /// <summary>
        /// Set once the host's closing event has already confirmed the discard, so OnClosing does
        /// not ask a second time.
        /// </summary>
        private bool _closeConfirmed;

        public StatusUpdateForm()
        {
            DoubleBuffered = true;
            _toolTip = new System.Windows.Forms.ToolTip();

            // OnLayout reads every control field, so layout stays suspended until all of them are
            // created.
            SuspendLayout();

            _providerSelect = new ProviderSelectControl();
            Controls.Add(_providerSelect);

            _postToLocation = new StatusUpdatePostToLocation(this);
            // Laying out the location picker first gives it a real Height, which the button
            // minimum size below depends on.
            _postToLocation.PerformLayout();

            _closeButton = new Button();
            _closeButton.AutoSize = true;
            _closeButton.Text = OStrings.O_Post_StatusUpdate_Form_Close_Button;
            _closeButton.Padding = new Padding(5.ScaleValue(), 0, 5.ScaleValue(), 0);
            // The buttons are at least as tall as the location picker, so the bottom row lines up.
            _closeButton.MinimumSize = new Size(75, _postToLocation.Height).ScaleValue();
            _closeButton.DialogResult = DialogResult.Cancel;
            Controls.Add(_closeButton);

            _postButton = new Button();
            _postButton.AutoSize = true;
            _postButton.Text = OStrings.O_Post_StatusUpdate_Form_Post_Button;
            _postButton.Padding = _closeButton.Padding;
            _postButton.MinimumSize = _closeButton.MinimumSize;
            Controls.Add(_postButton);

            _atMentionButton = new Button();
            _atMentionButton.BackgroundImage = CommonUI.Properties.CachedResources.AtMention;
            _atMentionButton.BackgroundImageLayout = ImageLayout.Zoom;
            // The @mention button is square, using the close button's current height.
            _atMentionButton.Size = new Size(_closeButton.Height, _closeButton.Height);
            _atMentionButton.TabStop = false;
            Controls.Add(_atMentionButton);

            _charsOverLabel = new Label();
            _charsOverLabel.AutoSize = true;
            _charsOverLabel.ForeColor = Color.Maroon;
            // The label gets formatted text with 0 so it has a measured size before it is first
            // shown.
            _charsOverLabel.Text = string.Format(OStrings.O_Post_StatusUpdate_Form_TooManyChars_Label, 0);
            _charsOverLabel.Visible = false;
            Controls.Add(_charsOverLabel);

            _txtWithAtMentions = new TextBoxWithAtMention();
            _txtWithAtMentions.AcceptsReturn = true;
            _txtWithAtMentions.AtMentionButton = _atMentionButton;
            _txtWithAtMentions.Multiline = true;
            _txtWithAtMentions.ParentToolTip = _toolTip;
            _txtWithAtMentions.ScrollBars = ScrollBars.Vertical;
            _txtWithAtMentions.BorderStyle = BorderStyle.None;
            Controls.Add(_txtWithAtMentions);

            CancelButton = _closeButton;
            Font = RenderUtils.Segoe8;
            // Automatic scaling is off because every size and offset is scaled by hand with
            // ScaleValue.
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(561, 166).ScaleValue();
            Icon = CachedResources.Icon_StatusUpdate;
            MaximizeBox = false;
            MinimumSize = new Size(500, 163).ScaleValue();
            Name = "StatusUpdateForm";
            SizeGripStyle = SizeGripStyle.Hide;
            StartPosition = FormStartPosition.CenterScreen;
            Text = OStrings.O_Post_StatusUpdate_Form_Title;

            _txtWithAtMentions.TabIndex = 0;
            _postToLocation.TabIndex = 1;
            _postButton.TabIndex = 2;
            _closeButton.TabIndex = 3;
            _providerSelect.TabIndex = 4;

            ResumeLayout(false);
            // ResumeLayout(false) skips the pending layout, and this explicit call runs OnLayout
            // once with every control in place.
            PerformLayout();

            // Runs before the handlers are attached, so the first provider selection is applied
            // directly without the switch confirmation.
            InitializeProvider();

            _txtWithAtMentions.TextChanged += OnTextChanged;
            _atMentionButton.Click += OnAtMentionButtonClicked;
            _postButton.Click += OnPostButtonClick;
            _closeButton.Click += OnCloseButtonClick;
            _providerSelect.SelectedProviderChanging += OnProviderControlChanging;
            _providerSelect.SelectedProviderChanged += OnProviderControlChanged;
            FormClosing += OnClosing;
            // Subscribes to a host-wide event; OnClosing removes the handler once a close actually
            // goes ahead.
            OutlookContext.Context.GetEventHolder<OutlookClosingEventArgs>().Event += OnOutlookClosingEvent;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The tooltip is not in Controls, so the form disposes it itself.
                _toolTip.SafeDispose(false);
            }
            base.Dispose(disposing);
        }

        protected override void OnLayout(LayoutEventArgs args)
        {
            base.OnLayout(args);

            _providerSelect.Size = new Size(ClientRectangle.Width, 38.ScaleValue());

            _closeButton.Top = ClientRectangle.Height - _closeButton.Height - 7.ScaleValue();
            _closeButton.Left = ClientRectangle.Width - 6.ScaleValue() - _closeButton.Width;
            _postButton.Top = _closeButton.Top;
            _postButton.Left = _closeButton.Left - _postButton.PreferredSize.Width - 11.ScaleValue();
            _atMentionButton.Top = _closeButton.Top;
            _atMentionButton.Left = _postButton.Left - _atMentionButton.PreferredSize.Width - 11.ScaleValue();
            // Centres the label vertically on the close button, then shifts it down 2 pixels.
            _charsOverLabel.Top = _closeButton.Top + (_closeButton.Height - _charsOverLabel.Height)/2 + 2;
            _charsOverLabel.Left = _atMentionButton.Left - _charsOverLabel.Width - 7.ScaleValue();

            _postToLocation.Top = _charsOverLabel.Top - 2 - (_postToLocation.Height -_charsOverLabel.Height)/2;
            _postToLocation.Left = 6.ScaleValue();
            // The picker may extend up to 15 scaled pixels short of the over-limit label, or of
            // the post button when the label is hidden, and never beyond 250 scaled. At unscaled
            // values, with the post button at x=380, the result is min(380-6-15, 250) = 250.
            _postToLocation.MaxWidth = Math.Min(((_charsOverLabel.Visible ? _charsOverLabel.Left : _postButton.Left) - _postToLocation.Left - 15.ScaleValue()), 250.ScaleValue()); //15 pix space left of label
            _postToLocation.PerformLayout();

            _txtWithAtMentions.Top = _providerSelect.Bottom + 7.ScaleValue();
            // The 2-pixel inset leaves room for the frame drawn in OnPaintBackground.
            _txtWithAtMentions.Left = _postToLocation.Left + 2;
            _txtWithAtMentions.Width = ClientRectangle.Width - _txtWithAtMentions.Left - 6.ScaleValue() - 2;
            _txtWithAtMentions.Height = _closeButton.Top - _txtWithAtMentions.Top - 7.ScaleValue();
        }

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
            // The text box has no border, so the form fills a margin one pixel wider in the box's
            // colour and draws a dark gray frame two pixels outside it.
            e.Graphics.FillRectangle(RenderUtils.GetBrush(_txtWithAtMentions.BackColor), _txtWithAtMentions.Left - 1, _txtWithAtMentions.Top - 1, _txtWithAtMentions.Width + 2, _txtWithAtMentions.Height + 2);
            e.Graphics.DrawRectangle(Pens.DarkGray, _txtWithAtMentions.Left - 2, _txtWithAtMentions.Top - 2, _txtWithAtMentions.Width + 3, _txtWithAtMentions.Height + 3);
        }

        private void OnProviderControlChanging(object sender, CancelEventArgs e)
        {
            // The question is shown only when there are mentions to lose. Otherwise the switch
            // goes ahead without asking.
            bool hasMessage = false;
            var warning = new StringBuilder(GStrings.SwitchAccountsQuestion);
            warning.AppendLine();

            if (_txtWithAtMentions.HasMentions())
            {
                warning.AppendLine(OStrings.Post_MentionsLostWarning);
                hasMessage = true;
            }

            if (hasMessage)
            {
                // Answering No cancels the provider switch.
                e.Cancel = !MessageBox.ShowQuestionYesNo(warning.ToString());
            }
        }

        private void OnProviderControlChanged(IMinevioServiceProvider provider)
        {
            // Existing mentions belong to the previous provider, so they are cleared before the
            // new one is set.
            _txtWithAtMentions.ClearAtMentions();
            _txtWithAtMentions.ServiceProvider = provider;
            // ActiveControl is saved and restored so that refreshing the location list does not
            // move the focus.
            var activeControl = ActiveControl;
            _postToLocation.UpdateData(provider);
            ActiveControl = activeControl;
        }

        private void OnPostButtonClick(object sender, EventArgs e)
        {
            Post(_txtWithAtMentions.GetTextWithAtMentions());
        }

        private void OnAtMentionButtonClicked(object sender, EventArgs e)
        {
            _txtWithAtMentions.AddAtMention();
        }

        private void OnCloseButtonClick(object sender, EventArgs e)
        {
            Close();
        }

        private void OnTextChanged(object sender, EventArgs e)
        {
            // Line breaks are not counted against the 420-character limit. For example, 425
            // characters that include two CRLF pairs count as 421, so charsOver is 1.
            int charsOver = _txtWithAtMentions.Text.Replace("\r", string.Empty).Replace("\n", string.Empty).Length - 420;
            if (charsOver > 0)
            {
                _charsOverLabel.Text = string.Format(OStrings.O_Post_StatusUpdate_Form_TooManyChars_Label, charsOver);
                // The label's width changes with the number, so it is placed again to the left of
                // the post button.
                _charsOverLabel.Left = _postButton.Left - _charsOverLabel.Width - 5;
                _charsOverLabel.Visible = true;
                _postButton.Enabled = false;
            }
            else
            {
                _charsOverLabel.Visible = false;
                _postButton.Enabled = true;
            }
        }

        private void OnOutlookClosingEvent(object sender, OutlookClosingEventArgs e)
        {
            // CheckClosing respects a cancel already set by another handler. If the close goes
            // ahead, the flag stops OnClosing from asking again.
            e.Cancel = CheckClosing(e.Cancel);
            if (!e.Cancel)
            {
                _closeConfirmed = true;
                DialogResult = DialogResult.Cancel;
                Close();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            var child = GetChildAtPoint(e.Location);
            // A disabled button gets no mouse events, so the form follows the pointer itself to
            // show the button's tooltip. ShowAlways acts as a flag, so Show runs only once per
            // hover.
            if (child != null && ReferenceEquals(child, _atMentionButton) && _atMentionButton.Enabled == false)
            {
                if (!_toolTip.ShowAlways)
                {
                    _toolTip.ShowAlways = true;
                    _toolTip.Show(_toolTip.GetToolTip(_atMentionButton), child, child.Width, child.Height);
                }
            }
            else
            {
                _toolTip.ShowAlways = false;
                _toolTip.Hide(_atMentionButton);
            }

            base.OnMouseMove(e);
        }

        private void OnClosing(object sender, FormClosingEventArgs e)
        {
            // No prompt is needed after a successful post (OK) or after a close the host has
            // already confirmed.
            if (DialogResult != DialogResult.OK && !_closeConfirmed)
            {
                e.Cancel = CheckClosing(e.Cancel);
            }

            if (!e.Cancel)
            {
                // The host handler is removed only when the form really closes. A cancelled close
                // keeps it subscribed.
                OutlookContext.Context.GetEventHolder<OutlookClosingEventArgs>().Event -= OnOutlookClosingEvent;
            }
        }

        private bool CheckClosing(bool cancel)
        {
            // Returns the incoming cancel unchanged when it is already set or the text is empty.
            // Otherwise choosing the option with id 0 (Cancel) keeps the form open, and id 1
            // (Close) lets it close.
            if (!cancel && !IsEmpty())
            {
                BringToFront();
                if (MessageBox.ShowQuestion(OStrings.O_Post_StatusUpdate_Form_Cancel_AreYouSureMessage, new Dictionary<int, string> {{1, GStrings.G_Close}, {0, GStrings.G_Cancel}}) == 0)
                {
                    cancel = true;
                }
            }

            return cancel;
        }

        private bool IsEmpty()
        {
            return _txtWithAtMentions.GetTextWithAtMentions().IsNullOrEmpty();
        }

        private void InitializeProvider()
        {
            var connections = OutlookContext.Context.ProvidersManager.GetProviders(false).ToList();
            // The selection prompt text is passed only when there is more than one provider;
            // otherwise it is null.
            _providerSelect.UpdateData(connections.Count > 1 ? GStrings.ProviderSelectControl_MessageText : null, connections);
            // Called directly to set the text box's provider and the location list for the first
            // selection.
            OnProviderControlChanged(_providerSelect.SelectedProvider);
        }

        private void Post(string message)
        {
            if (string.IsNullOrEmpty(message))
            {
                MessageBox.ShowErrorOk(OStrings.O_Post_StatusUpdate_Form_Error_EmptyMessage);
                return;
            }

            if (_postToLocation.SelectedLocation == null)
            {
                MessageBox.ShowErrorOk(OStrings.O_Post_StatusUpdate_Form_Error_MissingLocation);
                return;
            }

            var currentProvider = _providerSelect.SelectedProvider;
            var postToLocation = _postToLocation.SelectedLocation;

            // The entire-community entry is sent as a null location.
            if (_postToLocation.SelectedLocation.Id == StatusUpdatePostToLocation.TheEntireCommunityId)
            {
                postToLocation = null;
            }

            // RunWithWaitForm gives back the exception thrown by the service call, or null when
            // the call succeeded.
            var error = WaitFormHandler.RunWithWaitForm(OStrings.O_Post_StatusUpdate_Form_Wait_Label, () => { currentProvider.ContentService.PostStatusUpdate(message, postToLocation); });

            if (error == null)
            {
                _log.Info("Post status update finished successfully.");
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                _log.Error("Error posting status update.", error);
                // Invalid credentials are only logged, with no dialog for the user.
                if (error is CredentialsNotValidException)
                {
                    _log.Info("Ignoring CredentialsNotValidException on status update.");
                }
                else if (error is MissingJCAPITokenException)
                {
                    // For a missing token the provider is pinged first, and the callback is
                    // marshalled to the UI thread. The error appears only if the internet is down
                    // or the provider check fails.
                    currentProvider.Ping((connectionState) => SolvaTraContext.Context.InvokeFormAsync(() =>
                    {
                        if (connectionState == ConnectionState.InternetDown || !ConnectivityHelper.CheckProvider(currentProvider, true, null))
                            MessageBox.ShowErrorOk(error.Message);
                    }));
                }
                else if (error is SolvaTraException)
                {
                    MessageBox.ShowErrorOk(error.Message);
                }
                else
                {
                    // Errors that are not SolvaTraException get a generic message line before
                    // their own text.
                    MessageBox.ShowErrorOk(OStrings.Post_StattusUpdateErrorMessage + Environment.NewLine + error.Message);
                }
            }
        }
    }
}
