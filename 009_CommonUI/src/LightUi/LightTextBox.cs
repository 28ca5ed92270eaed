/*
 * Hosts a WinForms ExtendedTextBox as a child of the real parent control and keeps it over this
 * light element, whose own painting supplies the border and, when the box is hidden, the grey info
 * text. The box joins the host either in the parent constructor or in ParentControlSet. It is
 * repositioned on Layout and whenever a ScrollableVerticalControl host scrolls, because its bounds
 * are in host coordinates offset by LeftDeepScroll/TopDeepScroll. UpdateInfoState sets the box's
 * visibility from text, focus, info text and Visible; it runs when Text, InfoText or visibility is
 * set and on focus loss. Text box key, focus and text events are forwarded as this element's
 * events.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CommonUI.Misc;

namespace CommonUI.LightUi
{
    /// <summary>
    /// A real text box placed on the host over this element's area (inside TextboxPadding), with a
    /// border. While it is empty and not focused it is hidden and InfoText is painted instead; a
    /// click brings it back with the focus.
    /// </summary>
    public class LightTextBox : LightContainer
    {
        /// <summary>
        /// Owned by this element and disposed in Disposed.
        /// </summary>
        protected ExtendedTextBox _textbox;
        protected Padding _textboxPadding;

        private string _infoText;

        public LightTextBox()
        {
            Init();
        }

        public LightTextBox(Control parent)
            : base(parent)
        {
            Init();
            parent.Controls.Add(_textbox);
            HookScroll(parent);
        }

        public event KeyEventHandler TextboxKeyDown;

        public event EventHandler TextboxGotFocus;

        public event EventHandler TextboxTextChanged;

        private void Init()
        {
            // Defaults to 4 px left/right and 3 px top/bottom, scaled for DPI; the info text is
            // drawn in the same inset area.
            _textboxPadding = new Padding(HiDpiUtils.ScaleValue(4), HiDpiUtils.ScaleValue(3), HiDpiUtils.ScaleValue(4), HiDpiUtils.ScaleValue(3));
            BorderColor = RenderUtils.BorderColor;
            BackColor = Color.White;
            _textbox = new ExtendedTextBox { BorderStyle = BorderStyle.None, BackColor = Color.White };
            // Routes keys through the overridable KeyDown, so subclasses can take keys before
            // TextboxKeyDown is raised.
            _textbox.KeyDown += (s, e) => KeyDown(e);
            _textbox.GotFocus += OnTextboxGotFocus;
            _textbox.LostFocus += OnTextboxLostFocus;
            _textbox.TextChanged += OnTextboxTextChanged;
        }

        public string Text
        {
            get { return _textbox.Text; }
            set
            {
                _textbox.Text = value;
                // Typing does not pass here; only this setter, InfoText and focus loss recheck the
                // info text after a text change.
                UpdateInfoState();
            }
        }

        public Font Font
        {
            get { return _textbox.Font; }
            set { _textbox.Font = value; }
        }

        public Color BorderColor { get; set; }

        public string InfoText
        {
            get { return _infoText; }
            set
            {
                _infoText = value;
                UpdateInfoState();
            }
        }

        public bool Multiline
        {
            get { return _textbox.Multiline; }
            set { _textbox.Multiline = value; }
        }

        public bool AcceptsReturn
        {
            get { return _textbox.AcceptsReturn; }
            set { _textbox.AcceptsReturn = value; }
        }

        public int SelectionStart
        {
            get { return _textbox.SelectionStart; }
            set { _textbox.SelectionStart = value; }
        }

        public int SelectionLength
        {
            get { return _textbox.SelectionLength; }
            set { _textbox.SelectionLength = value; }
        }

        public int TabIndex
        {
            get { return _textbox.TabIndex; }
            set { _textbox.TabIndex = value; }
        }

        public bool Focused
        {
            get { return _textbox.Focused; }
        }

        public bool IsShowingInfoText
        {
            // True when this element is visible but its box has been hidden to show the info text.
            get { return !_textbox.Visible && Visible; }
        }

        public virtual Padding TextboxPadding
        {
            get { return _textboxPadding; }
            set { _textboxPadding = value; }
        }

        public override bool Enabled
        {
            get { return base.Enabled; }
            set
            {
                base.Enabled = value;
                _textbox.Enabled = value;
            }
        }

        public new bool Focus()
        {
            // Unhides the box first, since a hidden WinForms control cannot take focus; the info
            // text then stops painting.
            _textbox.Visible = Visible;
            return _textbox.Focus();
        }

        public void Select()
        {
            _textbox.Visible = Visible;
            _textbox.Select();
        }

        protected override void ParentControlSet()
        {
            var host = GetParentControl();
            // Adds the box to a given host only once and hooks that host's scrolling at the same
            // time.
            if (host != null && _textbox.Parent != host)
            {
                host.Controls.Add(_textbox);
                HookScroll(host);
            }
            base.ParentControlSet();
        }

        private void HookScroll(Control host)
        {
            var scrollable = host as ScrollableVerticalControl;
            if (scrollable != null)
            {
                scrollable.ScrollValueChanged += OnHostScrolled;
            }
        }

        private void OnHostScrolled(object sender, EventArgs e)
        {
            PlaceTextbox();
        }

        protected override void OnVisibleChanged()
        {
            UpdateInfoState();
            base.OnVisibleChanged();
        }

        protected override void Layout()
        {
            var padding = TextboxPadding;
            if (AutoSize)
            {
                var lineHeight = _textbox.Font.Height;
                var textHeight = lineHeight;
                if (_textbox.Multiline)
                {
                    // Measures a single space when the box is empty, so an empty box still gets
                    // one line; wrapping is at the inner width.
                    var measured = TextRenderer.MeasureText(_textbox.Text.Length > 0 ? _textbox.Text : " ", _textbox.Font,
                        new Size(Math.Max(1, Width - padding.Horizontal), 100000), TextFormatFlags.WordBreak | TextFormatFlags.TextBoxControl);
                    textHeight = Math.Max(lineHeight, measured.Height);
                    if (MaxHeight > 0)
                    {
                        // Example: a 15 px font and text measuring 45 px give textHeight 45; with
                        // MaxHeight 40 and vertical padding 6 it is capped at 34, and never below
                        // one line.
                        textHeight = Math.Min(textHeight, Math.Max(lineHeight, MaxHeight - padding.Vertical));
                    }
                }
                Height = textHeight + padding.Vertical;
            }
            PlaceTextbox();
            base.Layout();
        }

        private void PlaceTextbox()
        {
            var padding = TextboxPadding;
            // The box's bounds are in host coordinates, so the scroll offsets are added; width and
            // height never go below 1.
            _textbox.Bounds = new Rectangle(LeftDeepScroll + padding.Left, TopDeepScroll + padding.Top,
                Math.Max(1, Width - padding.Horizontal), Math.Max(1, Height - padding.Vertical));
        }

        protected override void PaintBackground(Graphics g, Rectangle clipRectangle)
        {
            base.PaintBackground(g, clipRectangle);
            // Width - 1 and Height - 1 keep the one-pixel border inside the element's area.
            g.DrawRectangle(RenderUtils.GetPen(BorderColor), LeftDeepScroll, TopDeepScroll, Width - 1, Height - 1);
        }

        protected override void Paint(Graphics g, Rectangle clipRectangle)
        {
            // The info text goes where the box would sit, in grey with an ellipsis, and wraps only
            // when Multiline.
            if (IsShowingInfoText && !string.IsNullOrEmpty(_infoText))
            {
                var padding = TextboxPadding;
                var rect = new Rectangle(LeftDeepScroll + padding.Left, TopDeepScroll + padding.Top, Width - padding.Horizontal, Height - padding.Vertical);
                TextRenderer.DrawText(g, _infoText, _textbox.Font, rect, SystemColors.GrayText,
                    TextFormatFlags.EndEllipsis | TextFormatFlags.NoPadding | (Multiline ? TextFormatFlags.WordBreak : TextFormatFlags.SingleLine));
            }
            base.Paint(g, clipRectangle);
        }

        protected override void MouseClick(LightMouseEventArgs e)
        {
            // A click on the info text brings the box back and focuses it.
            if (IsShowingInfoText && Enabled)
            {
                Focus();
            }
            base.MouseClick(e);
        }

        private void UpdateInfoState()
        {
            // Info text shows only when it is set, the box is empty and the box lacks focus; a
            // hidden element always hides the box.
            var showInfo = !string.IsNullOrEmpty(_infoText) && _textbox.TextLength == 0 && !_textbox.Focused;
            var textboxVisible = Visible && !showInfo;
            // Repaints only on an actual change, because the info text area must be redrawn.
            if (_textbox.Visible != textboxVisible)
            {
                _textbox.Visible = textboxVisible;
                InvalidateUi();
            }
        }

        /// <summary>
        /// Raises TextboxKeyDown; subclasses that take keys themselves call this for the rest.
        /// </summary>
        protected override void KeyDown(KeyEventArgs e)
        {
            // Raised only while the box has focus.
            if (TextboxKeyDown != null && _textbox.Focused)
            {
                TextboxKeyDown(this, e);
            }
        }

        protected virtual void OnTextChanged()
        {
        }

        protected virtual void OnLostFocus(object sender, EventArgs e)
        {
            // The base behaviour rechecks the info text, so it comes back when the box is left
            // empty.
            UpdateInfoState();
        }

        private void OnTextboxGotFocus(object sender, EventArgs e)
        {
            if (TextboxGotFocus != null)
            {
                TextboxGotFocus(this, e);
            }
        }

        private void OnTextboxLostFocus(object sender, EventArgs e)
        {
            OnLostFocus(sender, e);
        }

        private void OnTextboxTextChanged(object sender, EventArgs e)
        {
            OnTextChanged();
            if (TextboxTextChanged != null)
            {
                TextboxTextChanged(this, e);
            }
        }

        protected override void Disposed()
        {
            // Unhooks the scroll handler taken in HookScroll, then disposes the owned text box.
            var scrollable = GetParentControl() as ScrollableVerticalControl;
            if (scrollable != null)
            {
                scrollable.ScrollValueChanged -= OnHostScrolled;
            }
            _textbox.Dispose();
            base.Disposed();
        }
    }
}
