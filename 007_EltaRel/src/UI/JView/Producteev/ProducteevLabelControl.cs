/*
 * Draws a label chip in the label's own background and foreground colors, with its name and an ×
 * remove button that raises RemoveClick. Layout sets the height to the font height plus 2, rounded
 * up to even, places the name after a scaled margin and ends the width at the remove button's
 * right edge. A faint separator is painted at the name's right edge.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using CommonUI;
using CommonUI.LightUi;
using SolvaTra.Common.Objects.Producteev;

namespace EltaRel.UI.JView.Producteev
{
    public sealed class ProducteevLabelControl : LightContainer
    {
        private readonly ProducteevLabel _label;
        private readonly LightLabel _name;
        private readonly LightLabel _removeLabel;

        public ProducteevLabelControl(ProducteevLabel label) :
            base(false, false)
        {
            _label = label;
            BackColor = label.BackgroundColor;

            _name = new LightLabel(label.Name, RenderUtils.Segoe8, label.ForegroundColor, false);
            _name.ShowTooltipOnTrimmedText = true;
            AddChildControl(_name);

            string removeChar = '×'.ToString(System.Globalization.CultureInfo.InvariantCulture);
            _removeLabel = new LightLabel(removeChar, RenderUtils.Segoe8, label.ForegroundColor, true);
            _removeLabel.AutoSize = false;
            _removeLabel.Alignment = ContentAlignment.MiddleCenter;
            // Translucent white (alpha 51 of 255) lightens whatever background color the label
            // has.
            _removeLabel.HoverBackColor = Color.FromArgb(51, 255, 255, 255);
            _removeLabel.Width = HiDpiUtils.ScaleValue(15);
            AddChildControl(_removeLabel);
            _removeLabel.Click += OnRemoveClick;
        }

        public ProducteevLabel Item
        {
            get { return _label; }
        }

        protected override void PaintBackground(Graphics g, Rectangle clipRectangle)
        {
            base.PaintBackground(g, clipRectangle);
            // Near-transparent black darkens slightly on any label background, so the separator
            // shows without a fixed color.
            Pen borderPen = RenderUtils.GetPen(Color.FromArgb(25, 0, 0, 0));
            int removeBorder = _name.RightDeepScroll;
            g.DrawLine(borderPen, removeBorder, TopDeepScroll, removeBorder, BottomDeepScroll);
        }

        protected override void Layout()
        {
            // For example, font height 13 gives 15, which is rounded up to 16.
            Height = _name.Font.Height + 2;
            Height += Height % 2; // Round to closest even number
            int spacing = HiDpiUtils.ScaleValue(3);
            _name.Left = spacing;
            _name.Top = (Height - _name.Height) / 2;
            if (MaxWidth > 0)
            {
                // Reserves the left margin and the remove button, with no extra border pixels
                // because no border is drawn. An exact zero is replaced with -1.
                _name.MaxWidth = MaxWidth - spacing - _removeLabel.Width;
                if (_name.MaxWidth == 0)
                {
                    _name.MaxWidth = -1;
                }
            }
            _name.PerformLayout();

            _removeLabel.Top = 0;
            // The remove button spans the full height and starts 1 px after the name.
            _removeLabel.Height = Height;
            _removeLabel.Left = _name.Right + 1;
            _removeLabel.PerformLayout();
            // The width ends exactly at the remove button's right edge.
            Width = _removeLabel.Right;
        }

        public event Action<ProducteevLabelControl, ProducteevLabel> RemoveClick;

        private void OnRemoveClick(LightComponent control, LightMouseEventArgs args)
        {
            if (RemoveClick != null)
            {
                RemoveClick.Invoke(this, _label);
            }
        }
    }
}
