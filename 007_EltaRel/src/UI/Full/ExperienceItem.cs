/*
 * Shows one work-experience entry as a bold title, a link-coloured company label that opens a
 * stored link when clicked, and an optional description, with a separator line painted along the
 * bottom. SetData copies a WorkDetails into the labels and then calls Layout. Layout stacks the
 * labels and sets the item's own Height. Because the label widths come from Width, the caller must
 * set Width before calling SetData.
 */
using System.Drawing;
using SolvaTra.Common.Objects.Social;
using CommonUI;
using CommonUI.LightUi;
using SolvaTra.Common.Utilities;

namespace EltaRel.UI.Full
{
    internal sealed class ExperienceItem : LightContainer
    {
        private readonly LightLabel _titleLabel;
        private readonly LightLabel _companyLabel;
        private readonly LightLabel _descriptionLabel;
        /// <summary>
        /// Shared by the title and description so that both wrap at words and end in an ellipsis
        /// when cut short.
        /// </summary>
        private const System.Windows.Forms.TextFormatFlags TextFormat = System.Windows.Forms.TextFormatFlags.WordBreak | System.Windows.Forms.TextFormatFlags.EndEllipsis | System.Windows.Forms.TextFormatFlags.TextBoxControl;

        public ExperienceItem()
            : base(false, false)
        {
                        
            _titleLabel = new LightLabel(null, RenderUtils.Segoe8Bold, RenderUtils.LightBlackColor, false) { Format = TextFormat};
            AddChildControl(_titleLabel);

            _companyLabel = new LightLabel(null, RenderUtils.Segoe8, RenderUtils.LinkBlueColor, true);
            // The company label is the only label with a click handler.
            _companyLabel.Click += OnCompanyLabelClick;
            AddChildControl(_companyLabel);

            _descriptionLabel = new LightLabel(null, RenderUtils.Segoe8, RenderUtils.BlackColor, false) { Format = TextFormat,  MaxHeight = 800};
            AddChildControl(_descriptionLabel);           
        }

        public void SetData(WorkDetails workDetails)
        {
            // The 6 is not DPI-scaled, unlike the offsets used in Layout.
            _titleLabel.MaxWidth = Width - 6;
            _companyLabel.MaxWidth = _titleLabel.MaxWidth;
            _descriptionLabel.MaxWidth = _titleLabel.MaxWidth;

            _titleLabel.Text = workDetails.Title;
            _companyLabel.Text = workDetails.Company;
            // Tag carries the company link so the click handler can read it later.
            _companyLabel.Tag = workDetails.CompanyLink;

            if (workDetails.Summary.IsNullOrEmpty() == false)
            {
                _descriptionLabel.Visible = true;
                _descriptionLabel.Text = workDetails.Summary;
            }
            else
            {
                _descriptionLabel.Visible = false;
            }
            
            Layout();            
        }

        private void OnCompanyLabelClick(LightComponent c, LightMouseEventArgs e)
        {
            // The as-cast gives null when Tag does not hold a string.
            CommonUtils.OpenUrlSafe(_companyLabel.Tag as string);
        }

        protected override void Paint(Graphics g, Rectangle clipRectangle)
        {
            // The line is drawn before the base Paint, so the child labels paint on top of it.
            g.DrawLine(RenderUtils.BorderPen, Left + 2, BottomDeepScroll, Right - 5, BottomDeepScroll);
            base.Paint(g, clipRectangle);
        }

        protected override void Layout()
        {            
            _titleLabel.MaxWidth = Width - 6;
            _companyLabel.MaxWidth = _titleLabel.MaxWidth;
            _descriptionLabel.MaxWidth = _titleLabel.MaxWidth;

            _titleLabel.Location = new Point(Left + HiDpiUtils.ScaleValue(5), HiDpiUtils.ScaleValue(3));
            _titleLabel.PerformLayout();

            _companyLabel.Location = new Point(_titleLabel.Left, _titleLabel.Bottom + HiDpiUtils.ScaleValue(4));
            _companyLabel.PerformLayout();

            _descriptionLabel.Location = new Point(_titleLabel.Left, _companyLabel.Bottom + HiDpiUtils.ScaleValue(4));
            _descriptionLabel.PerformLayout();

            // The bottom edge follows the last visible label. With no description and the company
            // label ending at 40 at 100% scaling, Height is 45.
            Height = (_descriptionLabel.Visible ? _descriptionLabel.Bottom : _companyLabel.Bottom) + HiDpiUtils.ScaleValue(5);
        }
    }
}
