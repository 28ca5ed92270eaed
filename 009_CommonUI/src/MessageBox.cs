/*
 * Wraps the standard WinForms message box with the product name as caption and fixed button/icon
 * sets, and builds a small dialog for any set of buttons. Format runs string.Format only when args
 * are given, so text with braces passes unchanged without args. The Dictionary variants go through
 * ShowButtons, which shows ButtonsForm modally over the active form and returns its Result after
 * it closes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace CommonUI
{
    /// <summary>
    /// Message boxes with the product name as caption. The text is a format filled with args when
    /// any are given. The Dictionary forms show one button per entry (in order) and return the key
    /// of the button pressed, or of the last button when the box is closed otherwise.
    /// </summary>
    public static class MessageBox
    {
        public static DialogResult Show(string text)
        {
            return System.Windows.Forms.MessageBox.Show(text, CommonUiUtils.GetProductName());
        }

        public static void ShowErrorOk(string text, params object[] args)
        {
            System.Windows.Forms.MessageBox.Show(Format(text, args), CommonUiUtils.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void ShowWarningOk(string text, params object[] args)
        {
            System.Windows.Forms.MessageBox.Show(Format(text, args), CommonUiUtils.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        public static void ShowInformationOk(string text, params object[] args)
        {
            System.Windows.Forms.MessageBox.Show(Format(text, args), CommonUiUtils.GetProductName(), MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        public static bool ShowQuestionYesNo(string text, params object[] args)
        {
            return System.Windows.Forms.MessageBox.Show(Format(text, args), CommonUiUtils.GetProductName(), MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        public static int ShowQuestion(string text, Dictionary<int, string> buttons, params object[] args)
        {
            return ShowButtons(Format(text, args), buttons, SystemIcons.Question);
        }

        public static int ShowError(string text, Dictionary<int, string> buttons, params object[] args)
        {
            return ShowButtons(Format(text, args), buttons, SystemIcons.Error);
        }

        public static int ShowInformation(string text, Dictionary<int, string> buttons, params object[] args)
        {
            return ShowButtons(Format(text, args), buttons, SystemIcons.Information);
        }

        private static string Format(string text, object[] args)
        {
            // Example: text "{0} files" with args {3} gives "3 files"; with no args "{0} files" is
            // returned as is. A null text with args is formatted as an empty string.
            return args != null && args.Length > 0 ? string.Format(text ?? string.Empty, args) : text;
        }

        private static int ShowButtons(string text, Dictionary<int, string> buttons, Icon icon)
        {
            using (var form = new ButtonsForm(text, buttons, icon))
            {
                // Form.ActiveForm can be null, in which case the dialog has no owner.
                form.ShowDialog(Form.ActiveForm);
                return form.Result;
            }
        }

        private sealed class ButtonsForm : Form
        {
            public ButtonsForm(string text, Dictionary<int, string> buttons, Icon icon)
            {
                Text = CommonUiUtils.GetProductName();
                FormBorderStyle = FormBorderStyle.FixedDialog;
                MaximizeBox = MinimizeBox = false;
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.CenterParent;
                Font = RenderUtils.Segoe9;
                BackColor = Color.White;
                // The default result is the last key in the dictionary's enumeration order,
                // returned when the dialog closes without a button click; it is 0 with no buttons.
                Result = buttons.Count > 0 ? buttons.Keys.Last() : 0;

                var margin = HiDpiUtils.ScaleValue(12);
                var iconBox = new PictureBox { Image = icon.ToBitmap(), SizeMode = PictureBoxSizeMode.AutoSize, Location = new Point(margin, margin) };
                // Wraps the text at 360 scaled pixels; the label takes exactly the measured size.
                var textSize = TextRenderer.MeasureText(text ?? string.Empty, Font, new Size(HiDpiUtils.ScaleValue(360), 100000), TextFormatFlags.WordBreak);
                var label = new Label { Text = text, AutoSize = false, Size = textSize, Location = new Point(iconBox.Right + margin, margin) };
                Controls.Add(iconBox);
                Controls.Add(label);

                var top = Math.Max(label.Bottom, iconBox.Bottom) + margin;
                var buttonControls = new List<Button>();
                foreach (var pair in buttons)
                {
                    var key = pair.Key;
                    var button = new Button { Text = pair.Value, AutoSize = true, MinimumSize = new Size(HiDpiUtils.ScaleValue(75), 0) };
                    // Each handler captures its own copy of key, so every button returns its own
                    // entry.
                    button.Click += (s, e) =>
                    {
                        Result = key;
                        DialogResult = DialogResult.OK;
                        Close();
                    };
                    buttonControls.Add(button);
                    Controls.Add(button);
                }
                // Buttons are right-aligned to the label's right edge (at least 200 scaled pixels)
                // and placed from last to first with 6 scaled pixels between them, so they keep
                // dictionary order from left to right.
                var right = Math.Max(label.Right, HiDpiUtils.ScaleValue(200));
                var x = right;
                for (var i = buttonControls.Count - 1; i >= 0; i--)
                {
                    var size = buttonControls[i].GetPreferredSize(Size.Empty);
                    // Keeps each button at the 75-pixel minimum even when its preferred width is
                    // smaller.
                    size.Width = Math.Max(size.Width, buttonControls[i].MinimumSize.Width);
                    x -= size.Width;
                    buttonControls[i].Bounds = new Rectangle(x, top, size.Width, size.Height);
                    x -= HiDpiUtils.ScaleValue(6);
                }
                if (buttonControls.Count > 0)
                {
                    // Enter presses the first button.
                    AcceptButton = buttonControls[0];
                }
                // All buttons share one row at top, so the height adds one button's height and the
                // margin.
                ClientSize = new Size(right + margin, top + (buttonControls.Count > 0 ? buttonControls[0].Height : 0) + margin);
            }

            public int Result { get; private set; }
        }
    }
}
