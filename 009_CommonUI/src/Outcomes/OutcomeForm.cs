/*
 * Builds a fixed-size dialog that collects an outcome's details and hands them back as an
 * OutcomeData. The constructor stacks label and field pairs in a single column. With peopleOnly
 * set, only the people field is shown, and the address field appears only for an Outdated outcome.
 * Every text box is created either way, so a field that is not shown simply reads as empty.
 * Callers may fill the people field through AddPeople before showing the dialog, then read People
 * or GetData after it closes with OK.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CommonUI.AutoComplete;
using CommonUI.JView;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;

namespace CommonUI.Outcomes
{
    /// <summary>
    /// Asks for an outcome's note, the people it involves, a message to share with them and, for an
    /// outdated item, the address of the newer one.
    /// </summary>
    [System.ComponentModel.DesignerCategory("")]
    internal class OutcomeForm : Form
    {
        private readonly TextBox _noteTextBox;
        private readonly PeoplePlacesTextBox _peopleTextBox;
        private readonly TextBox _shareTextBox;
        private readonly TextBox _urlTextBox;

        public OutcomeForm(OutcomeTypes type, IMinevioServiceProvider provider, string title, bool peopleOnly)
        {
            // The caption joins the outcome type's display text and the item title with a colon
            // and a space.
            Text = string.Format("{0}: {1}", CommonJViewUtils.GetOutcomeText(type), title);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Font = RenderUtils.Segoe9;
            // With peopleOnly the client area is only 130 logical pixels high, since only the
            // people label and field are shown; both heights are scaled for the screen's DPI.
            ClientSize = HiDpiUtils.ScaleValue(new Size(400, peopleOnly ? 130 : 300));
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, Padding = new Padding(HiDpiUtils.ScaleValue(8)) };
            _noteTextBox = new TextBox { Dock = DockStyle.Fill, Multiline = true, Height = HiDpiUtils.ScaleValue(60) };
            // Searches people only, through the given provider, and shows at most two lines of
            // chosen names.
            _peopleTextBox = new PeoplePlacesTextBox { Dock = DockStyle.Fill, SearchMode = PeoplePlacesSearchMode.Peoples, ServiceProvider = provider, MaxLinesCount = 2, InfoText = "Type people's names" };
            _shareTextBox = new TextBox { Dock = DockStyle.Fill };
            _urlTextBox = new TextBox { Dock = DockStyle.Fill };
            // Controls are added in display order, and the single-column table stacks them top to
            // bottom.
            if (!peopleOnly)
            {
                table.Controls.Add(new Label { Text = "Note:", AutoSize = true });
                table.Controls.Add(_noteTextBox);
            }
            table.Controls.Add(new Label { Text = "People involved:", AutoSize = true });
            table.Controls.Add(_peopleTextBox);
            if (!peopleOnly)
            {
                table.Controls.Add(new Label { Text = "Message to them:", AutoSize = true });
                table.Controls.Add(_shareTextBox);
                if (type == OutcomeTypes.Outdated)
                {
                    table.Controls.Add(new Label { Text = "Address of the newer item:", AutoSize = true });
                    table.Controls.Add(_urlTextBox);
                }
            }
            // Both buttons carry a DialogResult, so a click closes a modal dialog without any
            // handler; nothing is checked, so an empty note or people list comes back as is.
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, AutoSize = true };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, AutoSize = true };
            var buttons = new FlowLayoutPanel { FlowDirection = FlowDirection.RightToLeft, Dock = DockStyle.Bottom, AutoSize = true };
            // In a RightToLeft flow the first control added sits rightmost, so Cancel ends up to
            // the right of OK.
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            // Adding the filling table before the bottom-docked strip lets the strip claim its
            // space first during docking, so the table takes only what is left.
            Controls.Add(table);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }

        /// <summary>
        /// Adds each person to the people field in the given order.
        /// </summary>
        public void AddPeople(System.Collections.Generic.IEnumerable<MinevioPerson> people)
        {
            foreach (var person in people)
            {
                _peopleTextBox.Add(person);
            }
        }

        public MinevioPerson[] People
        {
            // Keeps only the field's items that are MinevioPerson and copies them into a new array
            // on every read.
            get { return _peopleTextBox.Items.OfType<MinevioPerson>().ToArray(); }
        }

        public OutcomeData GetData()
        {
            // Note and message are trimmed. The address becomes null when it is blank or
            // whitespace, otherwise its trimmed text, so a form without the address field always
            // yields null. UserIds holds the inner Id of each person's Id, in the field's order.
            return new OutcomeData
            {
                Note = _noteTextBox.Text.Trim(),
                ShareMessage = _shareTextBox.Text.Trim(),
                UserIds = People.Select(p => p.Id.Id).ToArray(),
                UpdatedUrl = string.IsNullOrWhiteSpace(_urlTextBox.Text) ? null : _urlTextBox.Text.Trim()
            };
        }
    }
}
