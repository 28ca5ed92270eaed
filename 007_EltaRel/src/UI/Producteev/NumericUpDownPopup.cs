/*
 * Shows a small borderless popup holding a NumericUpDown that starts at a value clamped into the
 * given range. Pressing Return reports the value through the callback and closes the popup. Escape
 * and Tab are registered as close keys and do not call the callback here, and CloseDispose drops
 * the callback so it cannot fire after closing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using CommonUI;
using CommonUI.Misc;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;

namespace EltaRel.UI.Producteev
{
    [DesignerCategory("")]
    public sealed class NumericUpDownPopup : PopupForm, IHostedControl
    {
        private readonly IntPtr _realOwnerParent;
        private readonly NumericUpDown _textBox;
        private Action<int> _onFinished;
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public NumericUpDownPopup(IntPtr realOwnerParent, int minimum, int maxmimum, int value, Action<int> onFinished)
        {
            _realOwnerParent = realOwnerParent;
            _onFinished = onFinished;

            SuspendLayout();

            AutoSize = false;
            BackColor = Color.White;
            Padding = new Padding(1, 1, 1, 1);
            Width = HiDpiUtils.ScaleValue(240);
            Height = Font.Height*2;
            Font = RenderUtils.Segoe8;

            _textBox = new NumericUpDown();
            _textBox.BorderStyle = BorderStyle.None;
            _textBox.Font = Font;
            _textBox.Top = (Font.Height*2 - _textBox.Height)/2 + 1;
            _textBox.Left = HiDpiUtils.ScaleValue(3);
            _textBox.Minimum = minimum;
            _textBox.Maximum = maxmimum;
            // Clamps the start value into the range, so minimum 1, maximum 10 and value 15 start
            // at 10.
            _textBox.Value = Math.Max(Math.Min(value, maxmimum), minimum);
            // Puts the caret after the existing text rather than selecting it.
            _textBox.Select(_textBox.Text.Length, 0);
            Controls.Add(_textBox);

            // These keys close the popup without calling _onFinished.
            _closeKeys = new List<Keys>
                {
                    Keys.Escape,
                    Keys.Tab,
                };

            ResumeLayout(false);
            PerformLayout();

            // Attached to KeyUp, so Return is acted on when the key is released.
            _textBox.KeyUp += OnTextBoxKeyDown;
        }


        protected override void CloseDispose()
        {
            // Clearing the callback keeps it from being called once the popup is closing.
            _onFinished = null;
        }

        public IntPtr RealOwnerHandle
        {
            get { return _realOwnerParent; }
        }

        protected override ILog Log
        {
            get { return _log; }
        }

        protected override void OnLayout(LayoutEventArgs args)
        {
            base.OnLayout(args);

            _textBox.Width = _textBox.PreferredSize.Width;
            // The popup is shrunk to the editor's preferred width plus two pixels for the border
            // drawn in OnPaint.
            Width = _textBox.Right + 2;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            e.Graphics.DrawRectangle(Pens.DarkGray, 0, 0, Width - 1, Height - 1);
        }

        private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                // Value is a decimal, so it is converted to the callback's int before the popup
                // closes.
                if (_onFinished != null) _onFinished(Convert.ToInt32(_textBox.Value));
                ClosePopup();
                e.Handled = true;
            }
        }
    }
}
