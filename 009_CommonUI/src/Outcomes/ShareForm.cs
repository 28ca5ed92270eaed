/*
 * Lets the user pick people and write a message, then sends them a direct message that links to an
 * item. The constructor stores the provider, title, type and item id and builds the fields. The
 * Share button runs OnShareClick, which turns the message and the link from GetItemLink into an
 * HTML body and sends it behind a wait form. The dialog closes with OK only after a successful
 * send. On failure the error is logged and shown, and the dialog stays open for another try.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using CommonUI.AutoComplete;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;

namespace CommonUI.Outcomes
{
    /// <summary>
    /// Shares a community item with people: they get a direct message with the text and a link to the item.
    /// </summary>
    [System.ComponentModel.DesignerCategory("")]
    public class ShareForm : Form
    {
        /// <summary>
        /// One logger for the class, named after its declaring type.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IMinevioServiceProvider _provider;
        private readonly string _title;
        private readonly int _type;
        private readonly string _itemId;
        private readonly PeoplePlacesTextBox _peopleTextBox;
        private readonly TextBox _messageTextBox;

        public ShareForm(IMinevioServiceProvider provider, string title, int type, string itemId, string browseId)
        {
            _provider = provider;
            _title = title;
            _type = type;
            _itemId = itemId;
            Text = "Share: " + title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Font = RenderUtils.Segoe9;
            ClientSize = HiDpiUtils.ScaleValue(new Size(400, 220));
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, Padding = new Padding(HiDpiUtils.ScaleValue(8)) };
            _peopleTextBox = new PeoplePlacesTextBox { Dock = DockStyle.Fill, SearchMode = PeoplePlacesSearchMode.Peoples, ServiceProvider = provider, MaxLinesCount = 2, InfoText = "Type people's names" };
            _messageTextBox = new TextBox { Dock = DockStyle.Fill, Multiline = true, Height = HiDpiUtils.ScaleValue(80) };
            table.Controls.Add(new Label { Text = "Share with:", AutoSize = true });
            table.Controls.Add(_peopleTextBox);
            table.Controls.Add(new Label { Text = "Message:", AutoSize = true });
            table.Controls.Add(_messageTextBox);
            // Share has no DialogResult, so a click does not close the form by itself;
            // OnShareClick sets the result only after the message is sent.
            var share = new Button { Text = "Share", AutoSize = true };
            share.Click += OnShareClick;
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, AutoSize = true };
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, AutoSize = true };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(share);
            Controls.Add(table);
            Controls.Add(buttons);
            CancelButton = cancel;
        }

        /// <summary>
        /// The item's address at the provider's server.
        /// </summary>
        public static string GetItemLink(Uri serverUri, int type, string itemId)
        {
            // A null server gives an empty prefix, so the link then starts with a slash; trailing
            // slashes are cut so exactly one separator follows the server.
            var server = serverUri != null ? serverUri.AbsoluteUri.TrimEnd('/') : string.Empty;
            // A direct message type gives "<server>/messages/<itemId>", and any other type uses
            // discussions; the invariant culture keeps the format independent of the user's
            // locale.
            return string.Format(CultureInfo.InvariantCulture, "{0}/{1}/{2}", server, type == MinevioObjectTypes.DirectMessage ? "messages" : "discussions", itemId);
        }

        private void OnShareClick(object sender, EventArgs e)
        {
            // Takes the Id of every chosen item, whatever its kind.
            var recipients = _peopleTextBox.Items.Select(p => p.Id).ToArray();
            // With no recipients the click stops here with a warning, and the dialog stays open.
            if (recipients.Length == 0)
            {
                MessageBox.ShowWarningOk("Please choose the people to share with.");
                return;
            }
            var link = GetItemLink(_provider.ServerUri, _type, _itemId);
            // The message is HTML-encoded before line breaks become <br/>, so typed markup shows
            // as text. CRLF is replaced first so no stray carriage return is left. The link text
            // is the title, or the link itself when the title is null.
            var html = string.Format("{0}<br/><a href=\"{1}\">{2}</a>",
                WebUtility.HtmlEncode(_messageTextBox.Text).Replace("\r\n", "<br/>").Replace("\n", "<br/>"), WebUtility.HtmlEncode(link), WebUtility.HtmlEncode(_title ?? link));
            // The send runs behind a wait form, and the returned value is treated as the error,
            // with null meaning success.
            var error = WaitFormHandler.RunWithWaitForm("Sharing...", () => _provider.ContentService.SendDirectMessage(recipients, html));
            if (error != null)
            {
                _log.Error("Share failed", error);
                MessageBox.ShowErrorOk(error.Message);
                return;
            }
            // Setting DialogResult closes the modal dialog with OK.
            DialogResult = DialogResult.OK;
        }
    }
}
