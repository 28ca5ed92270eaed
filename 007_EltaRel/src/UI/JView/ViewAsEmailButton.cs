/*
 * A bordered link-style button that shows the view-as-email text. Its width is capped at 300, and
 * side padding shrinks as that cap gets narrower.
 */
using System.Windows.Forms;
using CommonUI;
using CommonUI.LightUi;
using SolvaTra.Common.Strings;
using System.Drawing;

namespace EltaRel.UI.JView
{
    internal sealed class ViewAsEmailButton : LightLabel
    {
        public ViewAsEmailButton()
            : base(GStrings.O_JView_ViewAsEmail_Button, RenderUtils.Segoe10Bold, RenderUtils.LinkBlueColor, false)
        {
            AutoSize = false;
            Alignment = ContentAlignment.MiddleCenter;
            Format = TextFormatFlags.EndEllipsis | TextFormatFlags.WordBreak;
            Padding = new Padding(10, 4, 10, 4);
            HandleMouse = true;
            BackColor = Color.FromArgb(252, 252, 252);
            HoverBackColor = Color.FromArgb(249, 249, 249);
            MaxWidth = 300;
            PerformLayout();
        }

        protected override void PaintBackground(Graphics g, Rectangle clipRectangle)
        {
            base.PaintBackground(g, clipRectangle);
            // The white line one pixel inside the outer border gives the button an inset edge.
            g.DrawRectangle(Pens.White, LeftDeep + 1, TopDeepScroll, Width - 2, Height - 1);
            g.DrawRectangle(RenderUtils.BorderPen, LeftDeep, TopDeepScroll, Width - 1, Height - 1);
        }

        public override void PerformLayout()
        {
            // This overrides the side padding set in the constructor. A MaxWidth above 130 gives
            // 10, 91 to 130 gives 5, and 90 or below gives 1, so 100 gives 5.
            RightPad = LeftPad = MaxWidth > 130 ? 10 : (MaxWidth > 90 ? 5 : 1);
            Size = CalculateTextSize();
            UpdateAllignment();
        }
    }
}
