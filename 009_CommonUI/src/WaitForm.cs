/*
 * Shows a small dialog with a word-wrapped message and a marquee progress bar, sized to fit the
 * text, plus a Cancel button when an operation handle is given. The handle is the only link to the
 * running work. The button and Cancel() both cancel the handle and close the form with
 * DialogResult.Cancel, and IsCanceled reads the handle's state back.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CommonUI.Files;
using SolvaTra.Common.Interfaces;

namespace CommonUI
{
    /// <summary>
    /// A small dialog with a text and a running progress bar; with an operation handle it has a
    /// Cancel button that cancels the operation.
    /// </summary>
    public class WaitForm : Form
    {
        /// <summary>
        /// May be null; then no Cancel button is made and IsCanceled is always false.
        /// </summary>
        private readonly IOperationHandle _operationHandle;

        public WaitForm(string text, string caption, IOperationHandle operationHandle)
            : this(text, caption, WaitDialogStyleTypes.Marquee, operationHandle)
        {
        }

        public WaitForm(string text, string caption, WaitDialogStyleTypes style, IOperationHandle operationHandle)
        {
            _operationHandle = operationHandle;
            Text = caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterScreen;
            Font = RenderUtils.Segoe9;
            BackColor = Color.White;

            var margin = HiDpiUtils.ScaleValue(12);
            var width = HiDpiUtils.ScaleValue(320);
            // Measures at the fixed width with a very tall limit so the height follows the wrapped
            // lines; a null text is measured as empty.
            var textSize = TextRenderer.MeasureText(text ?? string.Empty, Font, new Size(width, 100000), TextFormatFlags.WordBreak);
            // AutoSize is off so the label keeps exactly the measured height and the controls
            // below are placed from its Bottom.
            var label = new Label { Text = text, AutoSize = false, Location = new Point(margin, margin), Size = new Size(width, textSize.Height) };
            var progress = new ProgressBar
            {
                Style = ProgressBarStyle.Marquee,
                MarqueeAnimationSpeed = 30,
                Location = new Point(margin, label.Bottom + margin),
                Size = new Size(width, HiDpiUtils.ScaleValue(16))
            };
            Controls.Add(label);
            Controls.Add(progress);
            var bottom = progress.Bottom;
            if (operationHandle != null)
            {
                // Making it the form's CancelButton also lets the Esc key trigger it.
                CancelButton = new Button { Text = "Cancel", AutoSize = true };
                var cancel = (Button)CancelButton;
                // Places the button below the progress bar with its right edge on the bar's right
                // edge: x = margin + width - 75 scaled, and the button is 75 scaled wide.
                cancel.Location = new Point(margin + width - HiDpiUtils.ScaleValue(75), bottom + margin);
                cancel.Width = HiDpiUtils.ScaleValue(75);
                cancel.Click += (s, e) => Cancel();
                Controls.Add(cancel);
                bottom = cancel.Bottom;
            }
            // The client area wraps the lowest control plus one margin, so the form only grows by
            // a button row when there is a handle.
            ClientSize = new Size(width + 2 * margin, bottom + margin);
        }

        public bool IsCanceled
        {
            get { return _operationHandle != null && _operationHandle.IsCanceled; }
        }

        /// <summary>
        /// The handle is cancelled when there is one; the form closes with DialogResult.Cancel
        /// either way.
        /// </summary>
        public void Cancel()
        {
            if (_operationHandle != null)
            {
                _operationHandle.Cancel();
            }
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
