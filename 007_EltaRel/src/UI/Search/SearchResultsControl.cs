/*
 * Builds the filter bar at the top of a search results pane: a gray label, a row of clickable
 * filter images, and below them a SearchResultsListControl that fills the rest of the area. Each
 * image's Tag holds a group index, and clicking one sets the list's ExpandedGroupIndex. When the
 * list reports a change through ExpandedGroupChanged, every image is restyled so that only the
 * matching one is highlighted and unclickable. Layout positions the row and the list from the
 * parent's size. Paint draws a header band on older Office versions. Branding, provider and
 * automation events from the shared context are subscribed in the constructor and unsubscribed in
 * Disposed.
 */
using System.Drawing;
using System.Windows.Forms;
using CommonUI;
using CommonUI.GalleryImages;
using CommonUI.LightUi;
using CommonUI.Properties;
using SolvaTra.Common.Config;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Common.Enums;
using SolvaTra.Outlook.Common.CustomRegions;
using SolvaTra.Outlook.Common.Events.Automation;
using SolvaTra.Outlook.Common.Strings;
using Office.Common;

namespace EltaRel.UI.Search
{
    public sealed class SearchResultsControl : LightContainer
    {
        private readonly LightLabel _filterLabel;
        private readonly LightImage _allFilterImage;
        private readonly LightImage _contactsFilterImage;
        private readonly LightImage _emailFilterImage;
        private readonly LightImage _appoitmentsFilterImage;
        private readonly LightImage _attachmentsFilterImage;
        private readonly LightImage _minevioFilterImage;
        private readonly LightImage _producteevFilterImage;
        private readonly SearchResultsListControl _resultsList;

        public SearchResultsControl(ExplorerCustomRegionControlBase region)
            : base(region, true)
        {
            ArgChecker.AssertArgNotNull(region, "region");

            _filterLabel = new LightLabel(OStrings.O_SuperSearch_ResultsBar_Filter_Label, RenderUtils.Segoe10, Color.Gray);
            _filterLabel.Location = HiDpiUtils.ScaleValue(new Point(3, 7));
            AddChildControl(_filterLabel);

            _allFilterImage = new LightImage(Common16Images.All, true);
            _allFilterImage.Click += OnFilterBottonClick;
            _allFilterImage.Size = HiDpiUtils.ScaleValue(new Size(18, 18)); _allFilterImage.Padding = new Padding(1);
            // Tag is the group index this image selects: -1 here, then 0 to 5 for the later
            // images. OnFilterBottonClick and UpdateFilterImageByExpandedGroup both unbox Tag as
            // int, so every filter image needs an int Tag.
            _allFilterImage.Tag = -1;
            AddChildControl(_allFilterImage);
            _contactsFilterImage = new LightImage(Common16Images.Contact, true);
            _contactsFilterImage.Click += OnFilterBottonClick;
            _contactsFilterImage.Size = HiDpiUtils.ScaleValue(new Size(20, 18)); _contactsFilterImage.Padding = new Padding(2, 1, 2, 1);
            _contactsFilterImage.Tag = 0;
            AddChildControl(_contactsFilterImage);

            _emailFilterImage = new LightImage(Common16Images.Email, true);
            _emailFilterImage.Click += OnFilterBottonClick;
            _emailFilterImage.Size = HiDpiUtils.ScaleValue(new Size(20, 18)); _emailFilterImage.Padding = new Padding(2, 1, 2, 1);
            _emailFilterImage.Tag = 1;
            AddChildControl(_emailFilterImage);

            _appoitmentsFilterImage = new LightImage(Common16Images.Appointment, true);
            _appoitmentsFilterImage.Click += OnFilterBottonClick;
            _appoitmentsFilterImage.Size = HiDpiUtils.ScaleValue(new Size(20, 18)); _appoitmentsFilterImage.Padding = new Padding(2, 1, 2, 1);
            _appoitmentsFilterImage.Tag = 2;
            AddChildControl(_appoitmentsFilterImage);

            _attachmentsFilterImage = new LightImage(Common16Images.Attachment, true);
            _attachmentsFilterImage.Click += OnFilterBottonClick;
            _attachmentsFilterImage.Size = HiDpiUtils.ScaleValue(new Size(20, 18)); _attachmentsFilterImage.Padding = new Padding(2, 1, 2, 1);
            _attachmentsFilterImage.Tag = 3;
            AddChildControl(_attachmentsFilterImage);

            _minevioFilterImage = new LightImage(OutlookContext.Context.BrandingManager.DarkIconImage, true);
            _minevioFilterImage.Click += OnFilterBottonClick;
            _minevioFilterImage.Size = HiDpiUtils.ScaleValue(new Size(20, 18)); _minevioFilterImage.Padding = new Padding(2, 1, 2, 1);
            _minevioFilterImage.Tag = 4;
            // Visibility is the inverse of the IsYammer machine setting. OnMinevioProvidersChanged
            // re-evaluates it later, and Layout leaves a hidden image out of the row.
            _minevioFilterImage.Visible = !ConfigManager.IsSettingTrue(MachineSetting.IsYammer, false);
            AddChildControl(_minevioFilterImage);

            // The task filter exists only when IsSolvaTraOnly is not set, so
            // _producteevFilterImage may be null and every use must check it.
            if (!ConfigManager.IsSettingTrue(MachineSetting.IsSolvaTraOnly, false))
            {
                _producteevFilterImage = new LightImage(CachedResources.Producteev, true);
                _producteevFilterImage.Click += OnFilterBottonClick;
                _producteevFilterImage.Size = HiDpiUtils.ScaleValue(new Size(20, 18)); _producteevFilterImage.Padding = new Padding(2, 1, 2, 1);
                _producteevFilterImage.Tag = 5;
                AddChildControl(_producteevFilterImage);
            }

            // The list is added to the parent's real Controls collection, not through
            // AddChildControl, so it is a separate window that Layout must position and size by
            // hand.
            _resultsList = new SearchResultsListControl(region.WindowHandle);
            _resultsList.ExpandedGroupChanged += OnExpandedGroupChanged;
            _parent.Controls.Add(_resultsList);
            // Called once directly so the highlight matches the list's starting ExpandedGroupIndex
            // before any change event fires.
            OnExpandedGroupChanged(_resultsList.ExpandedGroupIndex);
            // Each of these subscriptions has a matching removal in Disposed; a handler added here
            // must also be removed there.
            SolvaTraContext.Context.GetEventHolder<BrandingChangedEventArgs>().Event += OnBrandingChangedEvent;
            SolvaTraContext.Context.GetEventHolder<MinevioProvidersChangedEventArgs>().Event += OnMinevioProvidersChanged;
            SolvaTraContext.Context.GetEventHolder<AutomationSelectSearchFilterEventArgs>().Event += OnAutomationSelectSearchFilter;
        }

        protected override void Paint(Graphics g, Rectangle clipRectangle)
        {
            int officeOffset = 0;
            // When OfficeVersion is 12, a one-pixel border is drawn and all later drawing is inset
            // by officeOffset so it stays inside that border.
            if (OutlookContext.Context.OfficeVersion == 12)
            {
                officeOffset = 1;
                g.DrawRectangle(ThemeHelper.GetBorderPen2007(), LeftDeep, TopDeepScroll, Width - 1, Height);
            }

            // Below 2013 the header band behind the filter row is filled, and a separator is drawn
            // 5 scaled pixels under the images, the same y that Layout uses as the list's top.
            if (!SolvaTraContext.Is2013OrAbove())
            {
                g.FillRectangle(Brushes.WhiteSmoke, LeftDeep + officeOffset, TopDeepScroll + officeOffset, Width - 2 * officeOffset, _allFilterImage.BottomDeepScroll + HiDpiUtils.ScaleValue(5));
                g.DrawLine(RenderUtils.BorderPen, LeftDeep + officeOffset, _allFilterImage.BottomDeepScroll + HiDpiUtils.ScaleValue(5), Width - 2 * officeOffset, _allFilterImage.BottomDeepScroll + HiDpiUtils.ScaleValue(5));
            }

            // Runs after the background so the label and images are painted over the band.
            base.Paint(g, clipRectangle);
        }

        protected override void Layout()
        {
            Size = _parent.Size; 
            int officeOffset = OutlookContext.Context.OfficeVersion == 12 ? 1 : 0;
            _filterLabel.Visible = true;
            _filterLabel.Location = new Point(HiDpiUtils.ScaleValue(3)+officeOffset, HiDpiUtils.ScaleValue(7) + officeOffset);
            int mediumMargin = HiDpiUtils.ScaleValue(9);
            int nextPoint = _filterLabel.Right + HiDpiUtils.ScaleValue(3);
            // Tests whether the label plus six images and five margins fit, using the contacts
            // image width for every image. At scale 1, a label ending at x=50 gives nextPoint 53
            // and needs 53+6*20+5*9=218; in a 200-wide control the label is hidden.
            if (nextPoint + (_contactsFilterImage.Width * 6) + (mediumMargin * 5) > Width)
            {
                _filterLabel.Visible = false;
                // With the label hidden, the images start where the label would have started.
                nextPoint = _filterLabel.Left;
            }
            _allFilterImage.Location = new Point(nextPoint, HiDpiUtils.ScaleValue(6) + officeOffset);
            _contactsFilterImage.Location = new Point(_allFilterImage.Right + mediumMargin, _allFilterImage.Top);
            _emailFilterImage.Location = new Point(_contactsFilterImage.Right + mediumMargin, _allFilterImage.Top);
            _appoitmentsFilterImage.Location = new Point(_emailFilterImage.Right + mediumMargin, _allFilterImage.Top);
            _attachmentsFilterImage.Location = new Point(_appoitmentsFilterImage.Right + mediumMargin, _allFilterImage.Top);
            nextPoint = _attachmentsFilterImage.Right + mediumMargin;
            // A hidden image is skipped without leaving a gap, so the next image moves left into
            // its slot.
            if (_minevioFilterImage.Visible)
            {
                _minevioFilterImage.Location = new Point(nextPoint, _allFilterImage.Top);
                nextPoint = _minevioFilterImage.Right + mediumMargin;
            }
            if (_producteevFilterImage != null)
            {
                _producteevFilterImage.Location = new Point(nextPoint, _allFilterImage.Top);
            }



            // The list sits one pixel below the separator line that Paint draws, inset by
            // officeOffset on the left.
            _resultsList.Location = new Point(LeftDeep+ officeOffset, _allFilterImage.BottomDeepScroll + HiDpiUtils.ScaleValue(5) + 1+ officeOffset);
            // The height takes everything below the filter row, so the list shrinks and grows with
            // the parent.
            _resultsList.Size = new Size(Width - 2 * officeOffset, Height - (_allFilterImage.Bottom + HiDpiUtils.ScaleValue(5) + 1));
            base.Layout();
        }

        private void OnMinevioProvidersChanged(object sender, MinevioProvidersChangedEventArgs e)
        {
            bool visible = !ConfigManager.IsSettingTrue(MachineSetting.IsYammer, false);
            // Layout is invalidated only when visibility actually flips, which avoids a relayout
            // on every provider event.
            if (_minevioFilterImage.Visible != visible)
            {
                _minevioFilterImage.Visible = visible;
                InvalidateLayout(true); 
            }
        }

        private void OnFilterBottonClick(LightComponent control, LightMouseEventArgs e)
        {
            // Only the list's index is set here. The highlight is applied in
            // OnExpandedGroupChanged.
            _resultsList.ExpandedGroupIndex = (int) control.Tag;
        }

        /// <summary>
        /// The automation keys pick all results, people (Communities), or the service's content
        /// (posts, groups, communities).
        /// </summary>
        private void OnAutomationSelectSearchFilter(object sender, AutomationSelectSearchFilterEventArgs e)
        {
            // A null type picks the all filter, Communities picks the contacts filter, and any
            // other type picks the branded image. The null mouse argument is passed through
            // because the click handler reads only the control.
            OnFilterBottonClick(e.SocialDataType == null ? _allFilterImage
                : e.SocialDataType == SocialDataTypes.Communities ? _contactsFilterImage : _minevioFilterImage, null);
        }

        private void OnExpandedGroupChanged(int expandedGroupIndex)
        {
            // Every image is visited so the previous selection loses its highlight. The producteev
            // image is checked for null because it may not exist.
            UpdateFilterImageByExpandedGroup(_allFilterImage, expandedGroupIndex);
            UpdateFilterImageByExpandedGroup(_contactsFilterImage, expandedGroupIndex);
            UpdateFilterImageByExpandedGroup(_emailFilterImage, expandedGroupIndex);
            UpdateFilterImageByExpandedGroup(_appoitmentsFilterImage, expandedGroupIndex);
            UpdateFilterImageByExpandedGroup(_attachmentsFilterImage, expandedGroupIndex);
            UpdateFilterImageByExpandedGroup(_minevioFilterImage, expandedGroupIndex);
            if (_producteevFilterImage != null)
            {
                UpdateFilterImageByExpandedGroup(_producteevFilterImage, expandedGroupIndex);
            }
            // Requests a repaint so the new background colors appear.
            InvalidateUi();
        }

        public static void UpdateFilterImageByExpandedGroup(LightImage image, int expandedGroupIndex)
        {
            // The selected image gets a light blue background and stops handling the mouse, so
            // clicking the active filter again does nothing. All others are transparent and
            // clickable.
            if (expandedGroupIndex == (int) image.Tag)
            {
                image.HandleMouse = false;
                image.BackColor = Color.FromArgb(205, 225, 255);
            }
            else
            {
                image.HandleMouse = true;
                image.BackColor = Color.Transparent;
            }
        }

        void OnBrandingChangedEvent(object sender, BrandingChangedEventArgs e)
        {
            // Swaps in the current branded icon so the filter image follows branding changes at
            // runtime.
            _minevioFilterImage.Image = OutlookContext.Context.BrandingManager.DarkIconImage;
        }

        protected override void Disposed()
        {
            // Unsubscribes from the list and the context events before base cleanup, so no handler
            // runs on a disposed control.
            _resultsList.ExpandedGroupChanged -= OnExpandedGroupChanged;
            SolvaTraContext.Context.GetEventHolder<BrandingChangedEventArgs>().Event -= OnBrandingChangedEvent;
            SolvaTraContext.Context.GetEventHolder<MinevioProvidersChangedEventArgs>().Event -= OnMinevioProvidersChanged;
            SolvaTraContext.Context.GetEventHolder<AutomationSelectSearchFilterEventArgs>().Event -= OnAutomationSelectSearchFilter;
            base.Disposed();
        }
    }
}
