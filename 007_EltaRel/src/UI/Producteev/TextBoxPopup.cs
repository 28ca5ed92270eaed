/*
 * Shows a small bordered popup with a borderless word-wrapping text box for entering one value.
 * Pressing Enter passes the trimmed text, if not blank, to the onFinished callback and then closes
 * the popup or clears the box, depending on CloseOnFinish. When line breaks are not allowed,
 * newlines in the initial text and in later edits become spaces while the caret keeps its place.
 * Layout measures the wrapped text so the box is as tall as its content and centered vertically.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using CommonUI;
using CommonUI.Misc;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Win32;

namespace EltaRel.UI.Producteev
{
    [System.ComponentModel.DesignerCategory("")]
    public sealed class TextBoxPopup : PopupForm, IHostedControl
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Win32 scroll message; with SB_BOTTOM it scrolls the text box to its last line.
        /// </summary>
        private const int WM_VSCROLL = 0x115;
        private const int SB_BOTTOM = 7;

        private readonly IntPtr _realOwnerParent;
        private readonly bool _allowLineBreaks;
        private readonly ExtendedTextBox _textBox;

        /// <summary>
        /// Cleared in CloseDispose so the callback is not invoked after the popup is closed.
        /// </summary>
        private Action<string> _onFinished;

        public TextBoxPopup(IntPtr realOwnerParent, string text, bool allowLineBreaks, Action<string> onFinished)
        {
            _realOwnerParent = realOwnerParent;
            _allowLineBreaks = allowLineBreaks;
            _onFinished = onFinished;

            SuspendLayout();
            AutoSize = false;
            BackColor = Color.White;
            Padding = new Padding(1, 1, 1, 1);
            Width = HiDpiUtils.ScaleValue(240);
            Font = RenderUtils.Segoe8;
            // The popup is two font lines tall.
            Height = Font.Height*2;

            _textBox = new ExtendedTextBox();
            _textBox.BorderStyle = BorderStyle.None;
            _textBox.AcceptsReturn = false;
            _textBox.AutoSize = false;
            _textBox.Multiline = true;
            _textBox.WordWrap = true;
            _textBox.Left = HiDpiUtils.ScaleValue(3);
            _textBox.Text = !allowLineBreaks && !text.IsNullOrEmpty() ? text.Replace(Environment.NewLine, " ") : text;
            Controls.Add(_textBox);

            _closeKeys = new List<Keys> { Keys.Escape, Keys.Tab };

            ResumeLayout(false);
            PerformLayout();

            _textBox.KeyDown += OnTextBoxKeyDown;
            _textBox.TextChanged += OnTextBoxTextChanged;
        }
        
        protected override void CloseDispose()
        {
            _onFinished = null;
        }

        #region IHostedControl

        public IntPtr RealOwnerHandle
        {
            get
            {
                return _realOwnerParent;
            }
        }

        public bool CloseOnFinish { get; set; }

        protected override ILog Log
        {
            get
            {
                return _log;
            }
        }

        #endregion

        #region events

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            if (_textBox.Text.Length > 0)
            {
                _textBox.SelectionStart = _textBox.Text.Length;
                // Posted asynchronously so the scroll to the bottom applies after the caret move
                // and the control's pending layout.
                CommonUiUtils.InvokeActionAsync(this, () => User32.SendMessage(_textBox.Handle, WM_VSCROLL, (IntPtr)SB_BOTTOM, IntPtr.Zero));
            }
        }

        protected override void OnLayout(LayoutEventArgs args)
        {
            base.OnLayout(args);

            // Popup width minus the 3 left offset and 2 for the border; at 240 and 100% scaling
            // that gives 235.
            _textBox.Width = Width - HiDpiUtils.ScaleValue(3) - 2;
            Size textSize = TextRenderer.MeasureText(_textBox.Text, _textBox.Font, new Size(_textBox.Width, int.MaxValue), TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl);
            // Clamps the measured height between one line and the popup height minus 4, then
            // rounds up to an even number so centering is symmetric. For example, a 13 measure
            // becomes 14, and in a 26-high popup its top is 6.
            int height = Math.Min(Math.Max(textSize.Height, (int)_textBox.Font.GetHeight()), Height - 4);
            height += height % 2;
            _textBox.Height = height;
            _textBox.Top = (Height - _textBox.Height) / 2;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            e.Graphics.DrawRectangle(Pens.DarkGray, 0, 0, Width - 1, Height - 1);
        }

        protected override void AfterShow()
        {
            _textBox.Focus();
        }

        private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // Only non-blank text reaches the callback, but the close or clear happens
                // regardless; Handled keeps Enter from reaching the box.
                if (_onFinished != null && !_textBox.Text.Trim().IsNullOrEmpty())
                    _onFinished(_textBox.Text.Trim());
                if (CloseOnFinish)
                {
                    ClosePopup();
                }
                else
                {
                    _textBox.Text = null;
                }
                e.Handled = true;
            }
        }

        private void OnTextBoxTextChanged(object sender, EventArgs e)
        {
            if (!_allowLineBreaks)
            {
                // Computes the caret from the text before it with newlines replaced, since each
                // two-character newline becomes one space. For example, "ab\r\ncd" with the caret
                // at 6 yields "ab cd" and caret 5. Setting Text raises this handler again, but
                // that pass finds no newlines.
                int caret = _textBox.Text.Substring(0, _textBox.SelectionStart).Replace(Environment.NewLine, " ").Length;
                _textBox.Text = _textBox.Text.Replace(Environment.NewLine, " ");
                _textBox.SelectionStart = caret;
            }
        }

        #endregion
    }
}
