/*
 * A light element that shows a notice as a wrapped label with a coloured background and a border.
 * Layout sets its width first and then takes its height from the label wrapped at that width. The
 * constructor runs Layout once, so the item has a size as soon as it is built.
 */
using System.Drawing;
using System.Windows.Forms;
using CommonUI.LightUi;

namespace CommonUI.Misc
{
    /// <summary>
    /// A notice on a host: wrapped text on a background coloured by its type (green info, yellow
    /// warning, red error) with a border. Its width follows MaxWidth (or the host), its height the text.
    /// </summary>
    public class AttentionItem : LightContainer
    {
        private readonly AttentionItemType _type;
        private readonly LightLabel _label;

        public AttentionItem(Control parent, AttentionItemType type, string text)
            : base(parent)
        {
            _type = type;
            Padding = new Padding(HiDpiUtils.ScaleValue(6));
            BackColor = type == AttentionItemType.Error ? RenderUtils.LightRedColor : (type == AttentionItemType.Warning ? RenderUtils.LightYellowColor : RenderUtils.LightGreenColor);
            _label = new LightLabel(text, RenderUtils.Segoe9, RenderUtils.BlackColor, false) { Format = TextFormatFlags.WordBreak | TextFormatFlags.EndEllipsis };
            AddChildControl(_label);
            // Run after the label is added, so the first layout measures the text.
            PerformLayout();
        }

        public AttentionItemType Type
        {
            get { return _type; }
        }

        public string Text
        {
            get { return _label.Text; }
            set { _label.Text = value; }
        }

        protected override void Layout()
        {
            // Keeps a width already set. Otherwise it takes the host's client width less Left on
            // both sides, or 300 scaled without a host, and then caps that at MaxWidth. Example:
            // host 500 wide, Left 10 and MaxWidth 400 give 480, capped to 400.
            var width = Width > 0 ? Width : (_parent != null ? _parent.ClientSize.Width - Left * 2 : HiDpiUtils.ScaleValue(300));
            if (MaxWidth > 0 && width > MaxWidth)
            {
                width = MaxWidth;
            }
            Width = width;
            _label.Location = new Point(Padding.Left, Padding.Top);
            // The label wraps at the width less both side paddings, and its bottom plus the bottom
            // padding becomes the height.
            _label.MaxWidth = width - Padding.Horizontal;
            _label.PerformLayout();
            Height = _label.Bottom + Padding.Bottom;
        }

        protected override void PaintBackground(Graphics g, Rectangle clipRectangle)
        {
            base.PaintBackground(g, clipRectangle);
            // Drawn at the DeepScroll position, so the border moves with the host's scroll.
            g.DrawRectangle(RenderUtils.BorderPen, LeftDeepScroll, TopDeepScroll, Width - 1, Height - 1);
        }
    }
}
