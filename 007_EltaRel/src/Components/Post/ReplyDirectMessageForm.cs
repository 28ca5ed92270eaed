/*
 * A dialog in which the user writes a reply to a direct message, which is posted through the
 * content service as an HTML-wrapped item. The constructor builds the controls, replaces their
 * text with resource strings, and subscribes to branding and host-closing events. OnClosing
 * removes those subscriptions once a close goes ahead. Send creates the item under a wait form. On
 * success it raises a replied event and closes with OK; on failure it shows the error and stays
 * open. Both OnClosing and the host-closing handler ask through CheckClosing before discarding
 * typed text. A DialogResult of OK or the _closeConfirmed flag stops OnClosing from asking a
 * second time.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows.Forms;
using System.Collections.Generic;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Strings;
using EltaRel.Properties;
using CommonUI;
using CommonUI.Properties;
using System.Drawing;

namespace EltaRel.Components.Post
{
    public class ReplyDirectMessageForm : Form
    {
        private readonly IMinevioServiceProvider _serviceProvider;
        /// <summary>
        /// Used as both root and item id of the reply, and later parsed with Convert.ToInt64 for
        /// the success event, so it must hold a numeric string.
        /// </summary>
        private readonly string _id = null;
        private readonly string _browseId = null;
        private System.ComponentModel.IContainer components;
        private Panel _panelTextBoxAtMantion;
        private PictureBox _logoLabel;
        private Button _btnSend;
        private Button _btnCancel;
        private Label _welcomeLabel;
        private Label _lblMessage;
        private Button _atMentionButton;
        private CommonUI.Misc.TextBoxWithAtMention _txtWithAtMentions;
        private ToolTip _toolTip;
        /// <summary>
        /// Set by OnOutlookClosingEvent after the user has confirmed, so the Close it triggers
        /// passes OnClosing without a second question.
        /// </summary>
        private bool _closeConfirmed;

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public ReplyDirectMessageForm(IMinevioServiceProvider serviceProvider, string id, string browseId)
        {
            ResizeRedraw = true;
            DoubleBuffered = true;

            _serviceProvider = serviceProvider;
            _id = id;
            _browseId = browseId;

            // Must come before FillUiTextFromResources and the wiring below, since they
            // dereference the controls created here; the resource strings then overwrite the
            // designer defaults.
            InitializeComponent();
            FillUiTextFromResources();

            try
            {
                _txtWithAtMentions.ServiceProvider = serviceProvider;
                OutlookContext.Context.GetEventHolder<BrandingChangedEventArgs>().Event += LoadBranding;
                OutlookContext.Context.GetEventHolder<OutlookClosingEventArgs>().Event += OnOutlookClosingEvent;
                // Applies the current branding at once; LoadBranding ignores its arguments, so
                // nulls are fine.
                LoadBranding(null, null);

                // Set AtMention for the control
                _txtWithAtMentions.AtMentionButton = _atMentionButton;
                // Any failure in this block is only logged, so the form still opens, possibly
                // without branding or at-mention wiring.
                _txtWithAtMentions.ParentToolTip = _toolTip;
            }
            catch (Exception ex)
            {
                _log.Error("Error", ex);
            }
        }

        private void FillUiTextFromResources()
        {
            Text = OStrings.O_Post_DirectMessage_Form_Title;
            _btnSend.Text = OStrings.O_Post_DirectMessage_Form_Post_Button;
            _btnCancel.Text = GStrings.G_Cancel;
            _welcomeLabel.Text = OStrings.O_Post_DirectMessage_ReplyForm_Title_Label;
            _lblMessage.Text = OStrings.O_Post_DirectMessage_Form_Message_Label;
        }

        /// <summary>
        /// Reads logo and colour from BrandingManager on every call, both at startup and on each
        /// change event; if reading fails, the previous image and colours stay.
        /// </summary>
        private void LoadBranding(object sender, BrandingChangedEventArgs themeChangedEventArgs)
        {
            try
            {
                // Logo handling
                _logoLabel.Image = OutlookContext.Context.BrandingManager.LogoImage;
                _welcomeLabel.BackColor = OutlookContext.Context.BrandingManager.BackColor;
                _logoLabel.BackColor = OutlookContext.Context.BrandingManager.BackColor;
            }
            catch (Exception ex)
            {
                _log.Error("Error", ex);
            }
        }

        /// <summary>
        /// A close after Send (DialogResult OK) or after a shutdown close the user already
        /// confirmed doesn't ask again; any other close asks before discarding text. The handlers
        /// are removed only once the close goes ahead, so a close the user cancels keeps the form
        /// on branding and shutdown events.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (DialogResult != DialogResult.OK && !_closeConfirmed)
            {
                e.Cancel = CheckClosing(e.Cancel);
            }

            if (!e.Cancel)
            {
                OutlookContext.Context.GetEventHolder<BrandingChangedEventArgs>().Event -= LoadBranding;
                OutlookContext.Context.GetEventHolder<OutlookClosingEventArgs>().Event -= OnOutlookClosingEvent;
            }
        }

        private void OnOutlookClosingEvent(object sender, OutlookClosingEventArgs e)
        {
            // The incoming Cancel is passed through, so if another handler has already cancelled
            // the shutdown, the user is not asked.
            e.Cancel = CheckClosing(e.Cancel);

            if (!e.Cancel)
            {
                // Marking the result Cancel and setting the flag before Close lets OnClosing skip
                // its own question for this already-confirmed close.
                DialogResult = DialogResult.Cancel;
                _closeConfirmed = true;
                Close();
            }
        }

        /// <summary>
        /// Returns cancel unchanged when it is already true or the box is empty. Otherwise it
        /// raises the form and asks; answer key 1 (Close) keeps false, key 0 (Cancel) returns true.
        /// Example: text "hi", cancel false, user picks Cancel, so the method returns true and the
        /// form stays open.
        /// </summary>
        private bool CheckClosing(bool cancel)
        {
            if (!cancel && !IsEmpty())
            {
                BringToFront();

                if (CommonUI.MessageBox.ShowQuestion(GStrings.ReplyForm_Cancel_AreYouSureMessage,
                    new Dictionary<int, string>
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
            // Emptiness is judged on the text including at-mentions, the same string Send would
            // post.
            if (!_txtWithAtMentions.GetTextWithAtMentions().IsNullOrEmpty())
            {
                return false;
            }
            return true;
        }

        private void OnSendClicked(object sender, EventArgs e)
        {
            Send(_txtWithAtMentions.GetTextWithAtMentions());
        }

        private void Send(string message)
        {
            // An empty reply does nothing and gives no feedback; the form stays open.
            if (string.IsNullOrEmpty(message))
            {
                return;
            }

            // For example, "Hi @x" becomes "<body>Hi @x</body>"; the text is inserted as is.
            message = String.Format("<body>{0}</body>", message);
            // Construct MinevioItem for new comment
            var itemProperties = new ReplyItemProperties
            {
                BrowseId = _browseId,
                RootItemType = ((int)MinevioObjectType.DirectMessage).ToString(),
                RootItemId = _id,
                ItemType = ((int)MinevioObjectType.DirectMessage).ToString(),
                ItemId = _id,
                HtmlBody = message
            };

            // Assigned inside the lambda; it is read below only when no exception came back, so
            // CreateItem has returned by then.
            MinevioObjectId newCommentId = null;

            // Call the api
            var exception = WaitFormHandler.RunWithWaitForm(OStrings.O_Post_DirectMessage_ReplyForm_Wait_Label,
              () =>
              {
                  // RunWithWaitForm reports failure by returning the exception, which is checked
                  // below.
                  newCommentId = _serviceProvider.ContentService.CreateItem(itemProperties, null);
              }
            );

            if (exception == null)
            {
                _log.Info("Send direct message finished successfully.");
                // Publishes the new item's id and type with the parent direct message's numeric id
                // and type.
                OutlookContext.Context.InvokeAsync(null,
                    new ItemRepliedSuccessfullyEventArgs(newCommentId.Id, newCommentId.Type, Convert.ToInt64(_id), (int)MinevioObjectType.DirectMessage));
                // Setting OK before Close makes OnClosing skip the discard question.
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                _log.Error("Error calling CreateComment", exception);
                // The form stays open with the text intact, so the user can retry.
                CommonUI.MessageBox.ShowErrorOk(OStrings.Post_ErrorReplyDirectMessage + Environment.NewLine + exception.Message);
            }
        }

        private void EnableControls(bool enabled)
        {
            _txtWithAtMentions.Enabled = enabled;
            _btnCancel.Enabled = enabled;
            _btnSend.Enabled = enabled;
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // Stretches the panel down to just above the Send button. Example: Send top 380, panel
            // top 57, default button top margin 3, so the height is 320.
            _panelTextBoxAtMantion.Height = _btnSend.Top - _panelTextBoxAtMantion.Top - _btnSend.Margin.Top;
            // Repaints the bottom-anchored buttons after they move.
            _btnCancel.Invalidate();
            _btnSend.Invalidate();
        }

        private void _atMentionButton_Click(object sender, EventArgs e)
        {
            _txtWithAtMentions.AddAtMention();
        }

        private void OnCancelButtonClick(object sender, EventArgs e)
        {
            // Goes through OnClosing, so non-empty text still prompts before closing.
            Close();
        }

        private void _txtWithAtMentions_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+Enter sends. A plain Enter inserts a newline, because the multiline box accepts
            // Return.
            if (e.Control && (e.KeyCode == Keys.Return))
            {
                OnSendClicked(this, EventArgs.Empty);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Designer layout; FillUiTextFromResources and LoadBranding later replace its texts, logo
        /// and header colours.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._panelTextBoxAtMantion = new System.Windows.Forms.Panel();
            this._txtWithAtMentions = new CommonUI.Misc.TextBoxWithAtMention();
            this._logoLabel = new System.Windows.Forms.PictureBox();
            this._btnSend = new System.Windows.Forms.Button();
            this._btnCancel = new System.Windows.Forms.Button();
            this._welcomeLabel = new System.Windows.Forms.Label();
            this._lblMessage = new System.Windows.Forms.Label();
            this._atMentionButton = new System.Windows.Forms.Button();
            this._toolTip = new System.Windows.Forms.ToolTip(this.components);
            this._panelTextBoxAtMantion.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._logoLabel)).BeginInit();
            this.SuspendLayout();
            // 
            // _panelTextBoxAtMantion
            // 
            this._panelTextBoxAtMantion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right));
            this._panelTextBoxAtMantion.Controls.Add(this._txtWithAtMentions);
            this._panelTextBoxAtMantion.Location = new System.Drawing.Point(13, 57);
            this._panelTextBoxAtMantion.Name = "_panelTextBoxAtMantion";
            this._panelTextBoxAtMantion.Size = new System.Drawing.Size(534, 317);
            this._panelTextBoxAtMantion.TabIndex = 2;
            // 
            // _txtWithAtMentions
            // 
            this._txtWithAtMentions.AcceptsReturn = true;
            this._txtWithAtMentions.AtMentionButton = null;
            this._txtWithAtMentions.Dock = System.Windows.Forms.DockStyle.Fill;
            this._txtWithAtMentions.Location = new System.Drawing.Point(0, 0);
            this._txtWithAtMentions.Multiline = true;
            this._txtWithAtMentions.Name = "_txtWithAtMentions";
            this._txtWithAtMentions.ParentToolTip = null;
            this._txtWithAtMentions.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this._txtWithAtMentions.ServiceProvider = null;
            this._txtWithAtMentions.Size = new System.Drawing.Size(534, 317);
            this._txtWithAtMentions.TabIndex = 0;
            this._txtWithAtMentions.KeyDown += new System.Windows.Forms.KeyEventHandler(this._txtWithAtMentions_KeyDown);
            // 
            // _logoLabel
            // 
            this._logoLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._logoLabel.BackColor = System.Drawing.Color.FromArgb(70, 93, 135);
            this._logoLabel.Image = CommonUI.Properties.CachedResources.LogoWhite;
            this._logoLabel.Location = new System.Drawing.Point(496, 5);
            this._logoLabel.Name = "_logoLabel";
            this._logoLabel.Size = new System.Drawing.Size(58, 29);
            this._logoLabel.TabIndex = 96;
            this._logoLabel.TabStop = false;
            // 
            // _btnSend
            // 
            this._btnSend.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._btnSend.Location = new System.Drawing.Point(390, 380);
            this._btnSend.Name = "_btnSend";
            this._btnSend.Size = new System.Drawing.Size(75, 24);
            this._btnSend.TabIndex = 3;
            this._btnSend.Text = "Send";
            this._btnSend.UseVisualStyleBackColor = true;
            this._btnSend.Click += new System.EventHandler(this.OnSendClicked);
            // 
            // _btnCancel
            // 
            this._btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._btnCancel.Location = new System.Drawing.Point(472, 380);
            this._btnCancel.Name = "_btnCancel";
            this._btnCancel.Size = new System.Drawing.Size(75, 24);
            this._btnCancel.TabIndex = 4;
            this._btnCancel.Text = "Cancel";
            this._btnCancel.UseVisualStyleBackColor = true;
            this._btnCancel.Click += new System.EventHandler(this.OnCancelButtonClick);
            // 
            // _welcomeLabel
            // 
            this._welcomeLabel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this._welcomeLabel.BackColor = System.Drawing.Color.FromArgb(70, 93, 135);
            this._welcomeLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(177)));
            this._welcomeLabel.ForeColor = System.Drawing.Color.White;
            this._welcomeLabel.Location = new System.Drawing.Point(0, 0);
            this._welcomeLabel.Name = "_welcomeLabel";
            this._welcomeLabel.Padding = new System.Windows.Forms.Padding(10, 0, 0, 0);
            this._welcomeLabel.Size = new System.Drawing.Size(562, 38);
            this._welcomeLabel.TabIndex = 98;
            this._welcomeLabel.Text = "Direct Message Reply";
            this._welcomeLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // _lblMessage
            // 
            this._lblMessage.AutoSize = true;
            this._lblMessage.ForeColor = System.Drawing.Color.FromArgb(64, 64, 64);
            this._lblMessage.Location = new System.Drawing.Point(10, 41);
            this._lblMessage.Name = "_lblMessage";
            this._lblMessage.Size = new System.Drawing.Size(53, 13);
            this._lblMessage.TabIndex = 97;
            this._lblMessage.Text = "Message:";
            // 
            // _atMentionButton
            // 
            this._atMentionButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._atMentionButton.BackgroundImage = CommonUI.Properties.CachedResources.AtMention;
            this._atMentionButton.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this._atMentionButton.Location = new System.Drawing.Point(13, 380);
            this._atMentionButton.Name = "_atMentionButton";
            this._atMentionButton.Size = new System.Drawing.Size(21, 21);
            this._atMentionButton.TabIndex = 99;
            this._atMentionButton.UseVisualStyleBackColor = true;
            this._atMentionButton.Click += new System.EventHandler(this._atMentionButton_Click);
            // 
            // ReplyDirectMessageForm
            // 
            this.AcceptButton = this._btnSend;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this._btnCancel;
            this.ClientSize = new System.Drawing.Size(559, 415);
            this.Controls.Add(this._atMentionButton);
            this.Controls.Add(this._btnSend);
            this.Controls.Add(this._btnCancel);
            this.Controls.Add(this._panelTextBoxAtMantion);
            this.Controls.Add(this._lblMessage);
            this.Controls.Add(this._logoLabel);
            this.Controls.Add(this._welcomeLabel);
            this.Icon = EltaRel.Properties.CachedResources.Icon_DirectMessage;
            this.MaximizeBox = false;
            this.MinimumSize = new System.Drawing.Size(450, 300);
            this.Name = "ReplyDirectMessageForm";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Direct Message";
            this._panelTextBoxAtMantion.ResumeLayout(false);
            this._panelTextBoxAtMantion.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this._logoLabel)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// The lowest version that the Reply Direct Message feature is supported (v5.0.1)
        /// </summary>
        public static readonly Version DirectMessageVersionSupported = new Version(5, 0, 1, 0);
    }
}
