/*
 * A popup that shows a wrapped message across an owner's width and closes itself on a timer or a
 * click. BeforeShow sizes it from the owner and the text, and GetPopupLocation places it in the
 * owner's client area by Alignment. AfterShow starts the timer, and CloseDispose stops and frees
 * it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CommonUI.Misc
{
    /// <summary>
    /// A popup with a message that closes itself after durationMs (or on a click).
    /// </summary>
    [System.ComponentModel.DesignerCategory("")]
    public class PopupMessageForm : PopupForm
    {
        private readonly string _message;
        private readonly Timer _timer;

        public PopupMessageForm(string message, int durationMs)
        {
            _message = message ?? string.Empty;
            Alignment = ContentAlignment.MiddleCenter;
            Font = RenderUtils.Segoe9;
            ForeColor = RenderUtils.BlackColor;
            Padding = new Padding(HiDpiUtils.ScaleValue(8));
            // Interval must be at least 1, so a zero or negative duration closes the popup at the
            // first tick.
            _timer = new Timer { Interval = Math.Max(1, durationMs) };
            _timer.Tick += (s, e) => ClosePopup();
        }

        public ContentAlignment Alignment { get; set; }

        public string Message
        {
            get { return _message; }
        }

        /// <summary>
        /// Takes the owner's width less Margin and the height of the wrapped message.
        /// </summary>
        protected override void BeforeShow()
        {
            var owner = PopupOwner;
            // Without an owner, the width is MaximumSize's width, or 400 scaled; in either case it
            // is at least 50 scaled.
            var width = owner != null ? owner.ClientSize.Width - Margin.Horizontal : (MaximumSize.Width > 0 ? MaximumSize.Width : HiDpiUtils.ScaleValue(400));
            width = Math.Max(HiDpiUtils.ScaleValue(50), width);
            // Measured wrapped at the width less padding with practically no height limit, so the
            // height fits every line.
            var size = TextRenderer.MeasureText(_message, Font, new Size(Math.Max(1, width - Padding.Horizontal), 100000), TextFormatFlags.WordBreak);
            Size = new Size(width, size.Height + Padding.Vertical);
        }

        /// <summary>
        /// Placed by Alignment inside the owner's client area less Margin (the given point is ignored
        /// when there is an owner).
        /// </summary>
        protected override Point GetPopupLocation(Control owner, int left, int top)
        {
            if (owner == null)
            {
                return base.GetPopupLocation(owner, left, top);
            }
            var area = new Rectangle(Margin.Left, Margin.Top, owner.ClientSize.Width - Margin.Horizontal, owner.ClientSize.Height - Margin.Vertical);
            // Alignments not named in a switch keep the area's left or top edge. Example: owner
            // 600 by 400, Margin 10 all round, popup 200 by 50 and MiddleCenter give the area
            // 10,10,580,380. Then x = 10 + 190 = 200 and y = 10 + 165 = 175, converted to screen
            // coordinates.
            int x = area.Left, y = area.Top;
            switch (Alignment)
            {
                case ContentAlignment.TopCenter:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.BottomCenter:
                    x += (area.Width - Width) / 2;
                    break;
                case ContentAlignment.TopRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.BottomRight:
                    x += area.Width - Width;
                    break;
            }
            switch (Alignment)
            {
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.MiddleRight:
                    y += (area.Height - Height) / 2;
                    break;
                case ContentAlignment.BottomLeft:
                case ContentAlignment.BottomCenter:
                case ContentAlignment.BottomRight:
                    y += area.Height - Height;
                    break;
            }
            return owner.PointToScreen(new Point(x, y));
        }

        protected override void AfterShow()
        {
            // Starting the timer here makes the duration count from when the popup shows.
            _timer.Start();
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            ClosePopup();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // The text is always centred inside the popup; Alignment only places the popup itself.
            var flags = TextFormatFlags.WordBreak | TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter;
            var rect = new Rectangle(Padding.Left, Padding.Top, ClientSize.Width - Padding.Horizontal, ClientSize.Height - Padding.Vertical);
            TextRenderer.DrawText(e.Graphics, _message, Font, rect, ForeColor, flags);
            e.Graphics.DrawRectangle(RenderUtils.BorderPen, 0, 0, Width - 1, Height - 1);
        }

        protected override void CloseDispose()
        {
            _timer.Stop();
            _timer.Dispose();
        }
    }
}
