/*
 * Shows a contact's summary and education text as two optional title-and-body label pairs stacked
 * down a scrollable parent. UpdateData reads both strings from the data context, sets the body
 * text and shows or hides each pair. Layout then sizes the control to its parent and places only
 * the visible pairs through LayoutItems. It hands the resulting height to the scrollable parent,
 * and lays out once more if that changed whether the scrollbar shows.
 */
using System.Drawing;
using CommonUI;
using CommonUI.LightUi;
using CommonUI.Misc;
using SolvaTra.Common.Objects.Social;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common.Social;
using SolvaTra.Outlook.Common.Strings;

namespace EltaRel.UI.Full
{
    /// <summary>
    /// Bio flyout - this control can only work in a FlyOut mode. 
    /// </summary>
    internal sealed class BioControl : DataControlBase
    {
        /// <summary>
        /// Each title is fixed text and each body label takes its text from the data; a pair is
        /// always shown or hidden together.
        /// </summary>
        private readonly LightLabel _summaryTitle;
        private readonly LightLabel _summaryLabel;
        private readonly LightLabel _educationTitle;
        private readonly LightLabel _educationLabel;

        public BioControl(ScrollableVerticalControl parent)
            : base(parent, false)
        {
            _summaryTitle = new LightLabel(OStrings.BioControl_SummaryLabel, RenderUtils.Segoe8Bold, RenderUtils.LightBlackColor, false);            
            // Body text wraps at word breaks, and MaxHeight caps how tall a long summary can grow.
            _summaryLabel = new LightLabel(null, RenderUtils.Segoe8, RenderUtils.BlackColor, false) { Format = System.Windows.Forms.TextFormatFlags.TextBoxControl | System.Windows.Forms.TextFormatFlags.WordBreak, MaxHeight = 800 };

            _educationTitle = new LightLabel(OStrings.BioControl_EducationLabel, RenderUtils.Segoe8Bold, RenderUtils.LightBlackColor, false);            
            // Same as the summary body, but WordEllipsis also truncates with an ellipsis when the
            // text hits MaxHeight.
            _educationLabel = new LightLabel(null, RenderUtils.Segoe8, RenderUtils.BlackColor, false) { Format = System.Windows.Forms.TextFormatFlags.TextBoxControl | System.Windows.Forms.TextFormatFlags.WordBreak | System.Windows.Forms.TextFormatFlags.WordEllipsis, MaxHeight = 800 };
        
            AddChildControl(_summaryTitle);   
            AddChildControl(_summaryLabel);   
            AddChildControl(_educationTitle);   
            AddChildControl(_educationLabel);      
        }   

        /// <summary>
        /// This is the "public" method to call when the data has changed. 
        /// </summary>
        public override void UpdateData(SocialBarDataContext dataContext)
        {
            // An empty value hides its whole pair, so LayoutItems skips it and the next pair moves
            // up. A hidden label keeps its old text until new text arrives.
            string summary = dataContext.ContactSummary;                       
            string education = dataContext.ContactEducation;

            // Show/hide Summary label/title...
            if (summary.IsNullOrEmpty() == false)
            {
                _summaryLabel.Text = summary;
                _summaryTitle.Visible = _summaryLabel.Visible = true;
            }
            else
            {
                _summaryTitle.Visible = _summaryLabel.Visible = false;
            }

            // Show/hide Education label/title...
            if (education.IsNullOrEmpty()==false)
            {
                _educationLabel.Text = education;
                _educationTitle.Visible = _educationLabel.Visible = true;
            }
            else
            {
                _educationTitle.Visible = _educationLabel.Visible = false;
            }        
        }

        protected override void Layout()
        {
            // A hidden control skips layout entirely and keeps its last size.
            if (Visible)
            {
                // Re-size this component to fill its parent ...
                Size = _parent.Size;

                // Always make this visible - layout helps to show/hide based on data.
                Scrollable.ScrollVisible = true;

                // First pass, using the width available before the scroll height is applied.
                int y = LayoutItems();

                // This is called to set the scroll height. If the scroll visibility changes
                // then adjust the height again to maximize use of the screen. 
                if (SetScrollClientHeight(y))
                {
                    // A scrollbar that appears or disappears can change the width returned by
                    // GetWidth, so the labels rewrap and the height is measured again. This second
                    // pass runs only once.
                    y = LayoutItems();
                    SetScrollClientHeight(y);
                }

                Height = y;
            }
        }

        /// <summary>
        /// Returns the y just below the last visible pair. With neither pair visible it returns
        /// only the scaled top margin of 6.
        /// </summary>
        private int LayoutItems()
        {
            int y = HiDpiUtils.ScaleValue(6);

            if (_summaryTitle.Visible)
            {
                _summaryTitle.Location = new Point(HiDpiUtils.ScaleValue(5), y);
                // Width minus 6 leaves room past the 5-pixel left indent. Each label's max width
                // is set before PerformLayout so that wrapping uses the current width.
                _summaryTitle.MaxWidth = GetWidth() - HiDpiUtils.ScaleValue(6);
                _summaryTitle.PerformLayout();

                // The gaps are 2 scaled pixels between a title and its body and 7 after a body. At
                // 100% scaling, a title ending at 20 puts the body at 22, and a body ending at 60
                // puts the next title at 67.
                y = _summaryTitle.Bottom + HiDpiUtils.ScaleValue(2);

                _summaryLabel.Location = new Point(HiDpiUtils.ScaleValue(5), y);
                _summaryLabel.MaxWidth = GetWidth() - HiDpiUtils.ScaleValue(6);                
                _summaryLabel.PerformLayout();

                y = _summaryLabel.Bottom + HiDpiUtils.ScaleValue(7);
            }

            // Starts at the y left by the summary pair, or at the top margin when the summary is
            // hidden.
            if (_educationTitle.Visible)
            {
                _educationTitle.Location = new Point(HiDpiUtils.ScaleValue(5), y);
                _educationTitle.MaxWidth = GetWidth() - HiDpiUtils.ScaleValue(6);
                _educationTitle.PerformLayout();

                y = _educationTitle.Bottom + HiDpiUtils.ScaleValue(2);
                _educationLabel.Location = new Point(HiDpiUtils.ScaleValue(5), y);
                _educationLabel.MaxWidth = GetWidth() - HiDpiUtils.ScaleValue(6);
                _educationLabel.PerformLayout();
                y = _educationLabel.Bottom + HiDpiUtils.ScaleValue(7);
            }

            return y;
        }
    }
}
