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
            _timer = new Timer { Interval = Math.Max(1, durationMs) };
            _timer.Tick += (s, e) => ClosePopup();
        }

        public ContentAlignment Alignment { get; set; }

        public string Message
        {
            get { return _message; }
        }

        protected override void BeforeShow()
        {
            var maxWidth = MaximumSize.Width > 0 ? MaximumSize.Width : HiDpiUtils.ScaleValue(400);
            var size = TextRenderer.MeasureText(_message, Font, new Size(Math.Max(1, maxWidth - Padding.Horizontal), 100000), TextFormatFlags.WordBreak);
            if (Width < size.Width + Padding.Horizontal)
            {
                Width = size.Width + Padding.Horizontal;
            }
            Height = size.Height + Padding.Vertical;
        }

        protected override void AfterShow()
        {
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
            var flags = TextFormatFlags.WordBreak;
            switch (Alignment)
            {
                case ContentAlignment.TopCenter:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.BottomCenter:
                    flags |= TextFormatFlags.HorizontalCenter;
                    break;
                case ContentAlignment.TopRight:
                case ContentAlignment.MiddleRight:
                case ContentAlignment.BottomRight:
                    flags |= TextFormatFlags.Right;
                    break;
            }
            switch (Alignment)
            {
                case ContentAlignment.MiddleLeft:
                case ContentAlignment.MiddleCenter:
                case ContentAlignment.MiddleRight:
                    flags |= TextFormatFlags.VerticalCenter;
                    break;
                case ContentAlignment.BottomLeft:
                case ContentAlignment.BottomCenter:
                case ContentAlignment.BottomRight:
                    flags |= TextFormatFlags.Bottom;
                    break;
            }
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
