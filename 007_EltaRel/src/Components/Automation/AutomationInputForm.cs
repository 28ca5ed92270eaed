/*
 * Builds a small fixed-size dialog in code, with one text box and OK and Cancel buttons. Enter and
 * Escape press those buttons through AcceptButton and CancelButton, and the caller reads Data once
 * ShowDialog has returned.
 */
using System.Drawing;
using System.Windows.Forms;

namespace EltaRel.Components.Automation
{
    /// <summary>
    /// Asks the automation user for one line of text. Data is the typed text after OK, and empty
    /// after Cancel or close.
    /// </summary>
    internal sealed class AutomationInputForm : Form
    {
        private readonly TextBox _textBox;

        public AutomationInputForm()
        {
            Text = "Automation";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            ShowInTaskbar = false;
            ClientSize = new Size(300, 70);

            _textBox = new TextBox { Location = new Point(10, 10), Width = 280 };
            // Setting a button's DialogResult makes a click close the modal dialog and copy that
            // value to the form's DialogResult, which Data checks.
            var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(134, 40) };
            var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(215, 40) };

            Controls.AddRange(new Control[] { _textBox, okButton, cancelButton });
            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        public string Data
        {
            // While the dialog is still open, DialogResult is None, so Data reads empty until OK
            // closes it.
            get { return DialogResult == DialogResult.OK ? _textBox.Text : string.Empty; }
        }
    }
}
