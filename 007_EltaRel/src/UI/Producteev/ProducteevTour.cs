/*
 * Shows a borderless, single-instance tour window with three kinds of page: a welcome page at
 * index -1, five content pages at 0–4 with screenshots and text, and a finish page at index 5.
 * Next and skip clicks, page circles, sign-in and arrow keys all go through MoveToPage. MoveToPage
 * clamps the index, toggles which lightweight components are visible, and then calls PerformLayout
 * so that OnLayout positions only the current page's components. A left press outside the visible
 * clickable components drags the window. Closing stores the "tour shown" setting and clears the
 * static instance, so the next ShowTour builds a new form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CommonUI;
using CommonUI.LightUi;
using SolvaTra.Common;
using SolvaTra.Common.Config;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Win32;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Strings;
using SolvaTra.Providers.Producteev;

namespace EltaRel.UI.Producteev
{
    public sealed class ProducteevTour : Form
    {
        /// <summary>
        /// The page layout is tied to these values: five circles and five text entries match
        /// NumberOfPages, content pages run 0–4, and FinishPageIndex equals NumberOfPages so the
        /// finish page follows page 4 directly.
        /// </summary>
        private const int NumberOfPages = 5;
        private const int WelcomePageIndex = -1;
        private const int FinishPageIndex = 5;

        /// <summary>
        /// Holds the one open tour form. ShowTour sets it and OnClosed clears it, because the
        /// constructor is private and ShowTour is the only place that creates a tour.
        /// </summary>
        private static ProducteevTour _instance;

        private readonly LightLabel _welcomeLabel;
        private readonly List<LightImage> _pageCircles;
        private readonly LightImage _nextIcon;
        private readonly LightLabel _nextLabel;
        private readonly LightImage _closeImage;
        private readonly LightLabel _signInLabel;
        private readonly LightImage _laptopImage;
        /// <summary>
        /// Lists the components where a left press must act as a click instead of starting a window
        /// drag; IsClickableRegion checks this list.
        /// </summary>
        private readonly List<LightComponent> _clickableControls;
        private readonly LightLabel _orLabel;
        private readonly LightLabel _skiptoTourLabel;
        private readonly LightLabel _pageTextLabel;
        private readonly LightImage _screenshot1;
        private readonly LightImage _screenshot2;
        private readonly LightImage _screenshot3;
        private readonly LightImage _screenshot4;
        private readonly LightImage _screenshot5;
        private readonly LightImage _finalBigV;
        private readonly LightImage _startHereImage;
        private readonly LightImage _exportImage;
        private readonly LightLabel _readyLabel;
        private readonly LightLabel _exportQuestion;
        private readonly LightLabel _exportLink;
        private readonly LightLabel _startHereLabel;
        private readonly LightLabel _tourAgainInstruction;

        /// <summary>
        /// Holds the text that _pageTextLabel shows, indexed by content page 0–4; it must stay the
        /// same length as NumberOfPages.
        /// </summary>
        private readonly string[] _pagesText = new[]
            {
                OStrings.ProducteevTour_Promotion1,
                OStrings.ProducteevTour_Promotion2,
                OStrings.ProducteevTour_Promotion3,
                OStrings.ProducteevTour_Promotion4,
                OStrings.ProducteevTour_Promotion5
            };

        /// <summary>
        /// Starts on the welcome page; once MoveToPage has run, the value always lies between
        /// WelcomePageIndex and FinishPageIndex.
        /// </summary>
        private int _pageindex = WelcomePageIndex;

        private ProducteevTour()
        {
            // This orange is the sign-in button background and the colour of the link-style
            // labels.
            var orangeColor = Color.FromArgb(255, 174, 0);
            // Layout is suspended while the components are created and resumed with false, so no
            // layout runs until MoveToPage calls PerformLayout below.
            SuspendLayout();
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.CenterScreen;
            MinimizeBox = false;
            MaximizeBox = false;
            DoubleBuffered = true;

            Text = OStrings.ProducteevTour_Title;
            Icon = EltaRel.Properties.CachedResources.Icon_Producteev;
            var backgroundImage = Properties.CachedResources.Tour_BG;
            BackgroundImage = backgroundImage;
            BackgroundImageLayout = ImageLayout.Zoom;
            // Background pixels that match the top-left pixel's colour are drawn transparent,
            // which gives the borderless window the shape of the artwork.
            TransparencyKey = backgroundImage.GetPixel(0, 0);
            // The form takes the background image's size, scaled for the current DPI, so the fixed
            // offsets used in the layout methods line up with the artwork.
            Size = HiDpiUtils.ScaleValue(backgroundImage.Size);

            _closeImage = new LightImage(this, Properties.CachedResources.Tour_x, true);

            _welcomeLabel = new LightLabel(this, OStrings.ProducteevTour_Welcome, RenderUtils.SegoePrint24Bold, Color.White);

            _laptopImage = new LightImage(this, Properties.CachedResources.Tour_Laptop);

            _signInLabel = new LightLabel(this, OStrings.ProducteevTour_Sign_in, RenderUtils.Segoe13Bold, Color.White, true)
            {
                BackColor = orangeColor,
                Padding = HiDpiUtils.ScaleValue(new Padding(3, 3, 3, 6))
            };
            _signInLabel.ShowTooltipOnTrimmedText = true;

            _orLabel = new LightLabel(this, OStrings.ProducteevTour_or, RenderUtils.Segoe13Bold, Color.White)
            {
                Padding = HiDpiUtils.ScaleValue(new Padding(0, 3, 0, 6))
            };

            _skiptoTourLabel = new LightLabel(this, OStrings.ProducteevTour_skip_to_tour, RenderUtils.Segoe13UnderlineBold, Color.White, true)
            {
                Padding = HiDpiUtils.ScaleValue(new Padding(0, 3, 0, 6))
            };
            _skiptoTourLabel.ShowTooltipOnTrimmedText = true;

            // One circle is created per content page; a circle's position in this list is the page
            // index that OnPageCircleClicked moves to.
            _pageCircles = new List<LightImage>(NumberOfPages);
            for (var i = 0; i < NumberOfPages; i++)
            {
                _pageCircles.Add(new LightImage(this, Properties.CachedResources.Tour_Circle, true));
            }

            _nextIcon = new LightImage(this, Properties.CachedResources.Tour_NextArrow, true);

            _nextLabel = new LightLabel(this, OStrings.ProducteevTour_Next, RenderUtils.SegoePrint14, orangeColor, true);

            // Starts without text; MoveToPage assigns an entry from _pagesText whenever a content
            // page is shown.
            _pageTextLabel = new LightLabel(this, null, RenderUtils.SegoePrint14, Color.White);
            _pageTextLabel.ShowTooltipOnTrimmedText = true;

            _screenshot1 = new LightImage(this, Properties.CachedResources.Tour_Page1);

            _screenshot2 = new LightImage(this, Properties.CachedResources.Tour_Page2);

            _screenshot3 = new LightImage(this, Properties.CachedResources.Tour_Page3);

            _screenshot4 = new LightImage(this, Properties.CachedResources.Tour_Page4);

            _screenshot5 = new LightImage(this, Properties.CachedResources.Tour_Page5);

            _finalBigV = new LightImage(this, Properties.CachedResources.Tour_BigV);

            // The label wraps by word and ends in an ellipsis; LayoutFinishPage caps its height at
            // 2.5 lines of its font.
            _readyLabel = new LightLabel(this, OStrings.ProducteevTour_Now_ready, RenderUtils.SegoePrint20Bold, Color.White)
                              {Format = (TextFormatFlags.TextBoxControl | TextFormatFlags.WordBreak | TextFormatFlags.WordEllipsis)};

            _exportQuestion = new LightLabel(this, OStrings.ProducteevTour_Want_to_export_Question, RenderUtils.SegoePrint10, Color.White)
                {Format = (TextFormatFlags.TextBoxControl | TextFormatFlags.WordBreak | TextFormatFlags.WordEllipsis)};

            _exportLink = new LightLabel(this, OStrings.ProducteevTour_Click_here, RenderUtils.SegoePrint10Underline, orangeColor, true);

            _startHereLabel = new LightLabel(this, OStrings.ProducteevTour_Start_here, RenderUtils.SegoePrint18, orangeColor, true);

            // The instruction text embeds the names of the help bar button and the tour menu
            // entry, so it points at the labels the user can actually find.
            _tourAgainInstruction = new LightLabel(this, string.Format(OStrings.ProducteevTour_tour_again,
                                                                       GStrings.G_OptionsAndHelp_Help_BarButton,
                                                                       OStrings.G_OptionsAndHelp_ProducteevTour), RenderUtils.Segoe11Bold, Color.White);

            _startHereImage = new LightImage(this, Properties.CachedResources.Tour_CheckBox, true);

            _exportImage = new LightImage(this, Properties.CachedResources.Tour_ExportArrow);

            ResumeLayout(false);

            // Sets the initial visibility and layout. When an account already exists, the lower
            // clamp in MoveToPage moves the tour straight to page 0 and skips the welcome page.
            MoveToPage(WelcomePageIndex);

            // This list is built after the first MoveToPage call; that order is fine, because
            // MoveToPage does not read the list.
            _clickableControls = new List<LightComponent> {_nextIcon, _nextLabel, _closeImage, _signInLabel, _skiptoTourLabel, _startHereLabel, _startHereImage, _exportLink};
            _clickableControls.AddRange(_pageCircles);

            _nextIcon.Click += OnNextClicked;
            _nextLabel.Click += OnNextClicked;
            _closeImage.Click += (component, args) => Close();
            _signInLabel.Click += OnSignInClicked;
            // Skip uses the same handler as Next, so from the welcome page it moves from -1 to
            // page 0.
            _skiptoTourLabel.Click += OnNextClicked;
            _startHereImage.Click += OnStartClicked;
            _startHereLabel.Click += OnStartClicked;
            _exportLink.Click += OnExportTasksClicked;
            foreach (var pageCircle in _pageCircles)
            {
                pageCircle.Click += OnPageCircleClicked;
            }
        }

        /// <summary>
        /// Shows the tour only if the shown setting is not true, unless showAnyway forces it. The
        /// work is posted through InvokeFormAsync, so the form is created and shown there. If a
        /// live instance exists it is only brought to front, and topMost then has no effect.
        /// </summary>
        public static void ShowTour(bool showAnyway = false, bool topMost = false)
        {
            if (showAnyway || !ConfigManager.IsSettingTrue(SettingName.Producteev_Tour_shown))
            {
                SolvaTraContext.Context.InvokeFormAsync(() =>
                    {
                        if (_instance == null || _instance.IsDisposed)
                        {
                            _instance = new ProducteevTour {TopMost = topMost};
                            _instance.Show();
                        }
                        else
                        {
                            _instance.BringToFront();
                        }
                    });
            }
        }

        /// <summary>
        /// Maps the clicked circle back to its page. IndexOf gives -1 when the sender is not one of
        /// the circles, and the page then stays as it is.
        /// </summary>
        private void OnPageCircleClicked(LightComponent arg1, LightMouseEventArgs arg2)
        {
            var image = arg1 as LightImage;
            var pageIndex = _pageCircles.IndexOf(image);
            if (pageIndex != -1)
            {
                MoveToPage(pageIndex);
            }
        }

        /// <summary>
        /// On the finish page the request for page 6 is clamped back to 5, so Next does nothing
        /// there.
        /// </summary>
        private void OnNextClicked(LightComponent arg1, LightMouseEventArgs arg2)
        {
            MoveToPage(_pageindex + 1);
        }

        /// <summary>
        /// Moves forward only when the connectivity check returns true; otherwise the tour stays on
        /// the welcome page.
        /// </summary>
        private void OnSignInClicked(LightComponent arg1, LightMouseEventArgs arg2)
        {
            if (OutlookContext.Context.ProducteevManager.CheckConnectivity(this))
            {
                MoveToPage(_pageindex + 1);
            }
        }

        /// <summary>
        /// The export event is raised only when the connectivity check passes, but the tour closes
        /// in either case.
        /// </summary>
        private void OnExportTasksClicked(LightComponent lightComponent, LightMouseEventArgs lightMouseEventArgs)
        {
            if (OutlookContext.Context.ProducteevManager.CheckConnectivity())
            {
                SolvaTraContext.Context.Invoke(this, new OpenExportTasksToProducteevEventArgs());
            }

            Close();
        }

        /// <summary>
        /// Opens the task view for the first provider when connectivity is available and then
        /// always closes. This needs Providers to hold at least one entry, because First() throws
        /// on an empty sequence.
        /// </summary>
        private void OnStartClicked(LightComponent arg1, LightMouseEventArgs arg2)
        {
            if (OutlookContext.Context.ProducteevManager.CheckConnectivity())
            {
                var first = OutlookContext.Context.ProducteevManager.Providers.First();
                OutlookContext.Context.InvokeAsync(this, new ShowProducteevViewEventArgs(OutlookHelper.GetActiveExplorerHandle(), first.ProviderId));
            }

            Close();
        }

        /// <summary>
        /// Any key press turns off TopMost, so after the first interaction the tour no longer stays
        /// above other windows. Back-style keys go one page back and forward-style keys go one page
        /// forward; MoveToPage clamps both ends.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            TopMost = false;

            switch (e.KeyCode)
            {
                case Keys.Escape:
                    Close();
                    break;
                case Keys.Back:
                case Keys.Left:
                case Keys.Up:
                case Keys.BrowserBack:
                    MoveToPage(_pageindex - 1);
                    break;
                case Keys.Right:
                case Keys.Down:
                case Keys.BrowserForward:
                    MoveToPage(_pageindex + 1);
                    break;
            }

            base.OnKeyDown(e);
        }

        /// <summary>
        /// Clamps the requested page and then shows only the current page's components. The lower
        /// bound is 0 when an account exists and -1 otherwise. Example: with an account, Left on
        /// page 0 asks for -1 and stays on 0; without an account it returns to the welcome page.
        /// From page 4, Right gives 5, the finish page; pressing it again asks for 6 and stays on
        /// 5.
        /// </summary>
        private void MoveToPage(int pageIndex)
        {
            _pageindex = pageIndex;
            _pageindex = Math.Max(_pageindex, OutlookContext.Context.ProducteevManager.HasAccount ? 0 : WelcomePageIndex);
            _pageindex = Math.Min(_pageindex, FinishPageIndex);

            var isWelcome = _pageindex == WelcomePageIndex;
            var isEnd = _pageindex == FinishPageIndex;
            var isPages = !isWelcome && !isEnd;

            _welcomeLabel.Visible = _laptopImage.Visible = _signInLabel.Visible = _orLabel.Visible = _skiptoTourLabel.Visible = isWelcome;

            // Circles are shown only on content pages, and only the circle for the current page
            // gets the filled image.
            for (var i = 0; i < NumberOfPages; i++)
            {
                _pageCircles[i].Visible = isPages;
                if (isPages)
                {
                    _pageCircles[i].Image = _pageindex == i ? EltaRel.Properties.CachedResources.Tour_CircleFull : EltaRel.Properties.CachedResources.Tour_Circle;
                }
            }

            _screenshot1.Visible = _pageindex == 0;
            _screenshot2.Visible = _pageindex == 1;
            _screenshot3.Visible = _pageindex == 2;
            _screenshot4.Visible = _pageindex == 3;
            _screenshot5.Visible = _pageindex == 4;

            // The guard is needed because _pagesText has only indices 0–4; indexing it with -1 or
            // 5 would throw.
            if (isPages)
            {
                _pageTextLabel.Text = _pagesText[_pageindex];
            }

            _pageTextLabel.Visible = _nextLabel.Visible = _nextIcon.Visible = isPages;

            // Every finish-page component is visible only when the index is FinishPageIndex.
            _startHereImage.Visible = _finalBigV.Visible = _readyLabel.Visible = _readyLabel.Visible = _exportQuestion.Visible = _exportLink.Visible = _exportImage.Visible = _startHereLabel.Visible = _tourAgainInstruction.Visible = isEnd;

            // PerformLayout runs OnLayout so the newly visible components get their positions, and
            // Invalidate repaints the form with the new page.
            PerformLayout();
            Invalidate();
        }

        /// <summary>
        /// A left press outside every visible clickable component releases mouse capture and sends
        /// WM_NCLBUTTONDOWN with HT_CAPTION. Windows then treats the press as a press on a caption,
        /// which lets the user drag the borderless window.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            TopMost = false;

            if (e.Button == MouseButtons.Left && !IsClickableRegion())
            {
                User32.ReleaseCapture();
                User32.SendMessage(Handle, User32.WM_NCLBUTTONDOWN, new IntPtr(User32.HT_CAPTION), IntPtr.Zero);
            }

            base.OnMouseDown(e);
        }

        /// <summary>
        /// Only visible components count, so hidden components left at an old page's positions do
        /// not block dragging.
        /// </summary>
        private bool IsClickableRegion()
        {
            return _clickableControls.Any(light => light.Visible && light.IsMouseInControl());
        }

        /// <summary>
        /// Lays out only the components of the current page, chosen by the same index tests as
        /// MoveToPage. The close image is placed at the top-right corner on every page, with a
        /// 10-pixel scaled margin.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs levent)
        {
            var isWelcome = _pageindex == WelcomePageIndex;
            var isEnd = _pageindex == FinishPageIndex;
            var isPages = !isWelcome && !isEnd;

            if (isWelcome)
            {
                LayoutWelcomePage();
            }
            else if (isPages)
            {
                LayoutPages();
            }
            else
            {
                LayoutFinishPage();
            }

            _closeImage.Location = new Point(ClientRectangle.Width - _closeImage.Width - HiDpiUtils.ScaleValue(10), HiDpiUtils.ScaleValue(10));

            base.OnLayout(levent);
        }

        /// <summary>
        /// Centres the sign-in, "or" and skip labels one under another in the strip to the right of
        /// the laptop image, leaving a 20-pixel scaled margin on the right.
        /// </summary>
        private void LayoutWelcomePage()
        {
            var sideSpacing = HiDpiUtils.ScaleValue(20);

            _welcomeLabel.Location = HiDpiUtils.ScaleValue(new Point(265, 12));
            _welcomeLabel.PerformLayout();

            _laptopImage.Location = HiDpiUtils.ScaleValue(new Point(60, 100));

            var labelWidth = ClientRectangle.Width - _laptopImage.Right - sideSpacing;

            _signInLabel.MaxWidth = labelWidth;
            _signInLabel.PerformLayout();

            // Widens the sign-in button with side padding. Example: labelWidth 300, Width 126 and
            // a padding of 3 on each side give 300 − 60 − 126 − 6 = 108, so each side gets 54. The
            // vertical padding is reset to 3 at the top and 3 at the bottom.
            var padding = labelWidth - HiDpiUtils.ScaleValue(60) - _signInLabel.Width - _signInLabel.Padding.Right - _signInLabel.Padding.Left;

            if (padding > 0)
            {
                _signInLabel.Padding = new Padding(padding / 2, HiDpiUtils.ScaleValue(3), padding / 2, HiDpiUtils.ScaleValue(3));
                _signInLabel.PerformLayout();
            }

            _signInLabel.Location = new Point(_laptopImage.Right + (labelWidth - _signInLabel.Width) / 2, HiDpiUtils.ScaleValue(160));

            _orLabel.PerformLayout();
            _orLabel.Location = new Point(_laptopImage.Right + (labelWidth - _orLabel.Width) / 2, _signInLabel.Bottom);

            _skiptoTourLabel.MaxWidth = labelWidth;
            _skiptoTourLabel.PerformLayout();
            _skiptoTourLabel.Location = new Point(_laptopImage.Right + (labelWidth - _skiptoTourLabel.Width) / 2, _orLabel.Bottom);
        }

        /// <summary>
        /// Stacks the five circles in a column at x = 50 (scaled) and centres the column
        /// vertically. Example: a client height of 400 with 12-pixel circles gives (400 − 60 − 5·4)
        /// / 2 = 160 for the first circle's top.
        /// </summary>
        private void LayoutPages()
        {
            var sideSpacing = HiDpiUtils.ScaleValue(20);
            var circleSpacing = HiDpiUtils.ScaleValue(5);
            var top = (ClientRectangle.Height - _pageCircles.Sum(image => image.Height) - circleSpacing*(NumberOfPages-1))/2;

            foreach (var pageCircle in _pageCircles)
            {
                pageCircle.Location = new Point(HiDpiUtils.ScaleValue(50), top);
                top += circleSpacing + pageCircle.Height;
            }

            _nextLabel.PerformLayout();
            // The next arrow sits in the bottom-right corner with a 20-pixel margin, and the Next
            // label sits to its left, centred vertically on it.
            _nextIcon.Location = new Point(ClientRectangle.Width - sideSpacing - _nextIcon.Width, ClientRectangle.Height - sideSpacing - _nextIcon.Height);
            _nextLabel.Location = new Point(_nextIcon.Left - _nextLabel.Width, _nextIcon.Top + (_nextIcon.Height - _nextLabel.Height) / 2);

            // Page text and screenshots start at the right edge of the circle column. The text
            // fills the space up to the Next label and shares that label's top.
            var pageItemsLeft = _pageCircles.Max(image => image.Right);

            _pageTextLabel.MaxWidth = _nextLabel.Left - pageItemsLeft;
            _pageTextLabel.PerformLayout();
            _pageTextLabel.Location = new Point(pageItemsLeft, _nextLabel.Top);

            // Only the visible screenshot is placed; each one has its own offset from the circle
            // column.
            if (_screenshot1.Visible)
            {
                _screenshot1.Location = new Point(pageItemsLeft, HiDpiUtils.ScaleValue(30));
            }
            if (_screenshot2.Visible)
            {
                _screenshot2.Location = new Point(pageItemsLeft + HiDpiUtils.ScaleValue(10), HiDpiUtils.ScaleValue(60));
            }
            if (_screenshot3.Visible)
            {
                _screenshot3.Location = new Point(pageItemsLeft + HiDpiUtils.ScaleValue(25), HiDpiUtils.ScaleValue(65));
            }
            if (_screenshot4.Visible)
            {
                _screenshot4.Location = new Point(pageItemsLeft + HiDpiUtils.ScaleValue(10), 0);
            }
            if (_screenshot5.Visible)
            {
                _screenshot5.Location = new Point(pageItemsLeft + HiDpiUtils.ScaleValue(70), HiDpiUtils.ScaleValue(40));
            }
        }

        /// <summary>
        /// Places the big check image on the left, with the text to its right. The text is the
        /// ready label, then a start-here row and an export row, and the tour-again instruction is
        /// centred at the bottom.
        /// </summary>
        private void LayoutFinishPage()
        {
            _finalBigV.Location = HiDpiUtils.ScaleValue(new Point(35, 80));

            var textLeft = _finalBigV.Right + HiDpiUtils.ScaleValue(10);
            var textWidth = ClientRectangle.Width - textLeft - HiDpiUtils.ScaleValue(20);

            _readyLabel.Location = new Point(textLeft, _finalBigV.Top);
            // Limits the heading to 2.5 times its font height, which leaves room for two wrapped
            // lines before the word ellipsis cuts the rest.
            _readyLabel.MaxHeight = (int)(_readyLabel.Font.Height * 2.5);
            _readyLabel.MaxWidth = textWidth;
            _readyLabel.PerformLayout();

            var startHereLeft = textLeft + HiDpiUtils.ScaleValue(10);
            // The icons share a column as wide as the wider of the two images, so the start-here
            // and export texts start at the same x.
            var startHereTextLeft = textLeft + HiDpiUtils.ScaleValue(10) + Math.Max(_startHereImage.Width, _exportImage.Width);

            // The text width shrinks by that icon column, so the row labels still end 20 pixels
            // (scaled) short of the right edge.
            textWidth -= Math.Max(_startHereImage.Width, _exportImage.Width);

            _startHereLabel.MaxWidth = textWidth;
            _startHereLabel.PerformLayout();

            // Each row is as tall as its taller part, and the image and label are each centred
            // vertically within that height.
            var startHereRowHeight = Math.Max(_startHereImage.Height, _startHereLabel.Height);
            var startHereRowTop = _readyLabel.Bottom + HiDpiUtils.ScaleValue(10);

            _startHereImage.Location = new Point(startHereLeft, startHereRowTop + (startHereRowHeight - _startHereImage.Height)/2);
            _startHereLabel.Location = new Point(startHereTextLeft, startHereRowTop + (startHereRowHeight - _startHereLabel.Height)/2);

            _exportQuestion.MaxHeight = (int)(_exportQuestion.Font.Height * 2.5);
            _exportQuestion.MaxWidth = textWidth;
            _exportQuestion.PerformLayout();

            _exportLink.MaxWidth = textWidth;
            _exportLink.PerformLayout();

            // The export row's height is the larger of the arrow image and the question stacked
            // above the link; the link always sits directly under the question.
            var exportHeight = Math.Max(_exportImage.Height, _exportQuestion.Height + _exportLink.Height);
            var exportRowTop = Math.Max(_startHereImage.Bottom, _startHereLabel.Bottom) + HiDpiUtils.ScaleValue(10);

            _exportImage.Location = new Point(startHereLeft, exportRowTop + (exportHeight - _exportImage.Height)/2);
            _exportQuestion.Location = new Point(startHereTextLeft, exportRowTop + (exportHeight - _exportQuestion.Height - _exportLink.Height) / 2);
            _exportLink.Location = new Point(startHereTextLeft, _exportQuestion.Bottom);

            // The instruction may use the full client width minus 30 scaled pixels, and it is
            // centred 20 pixels above the bottom edge.
            _tourAgainInstruction.MaxWidth = ClientRectangle.Width - HiDpiUtils.ScaleValue(30);
            _tourAgainInstruction.PerformLayout();

            _tourAgainInstruction.Location = new Point((ClientRectangle.Width - _tourAgainInstruction.Width)/2,
                                                       ClientRectangle.Height - _tourAgainInstruction.Height - HiDpiUtils.ScaleValue(20));
        }

        /// <summary>
        /// Stores the shown setting, so later ShowTour calls without showAnyway do nothing. It then
        /// disposes and clears the static instance, so the next request builds a new form.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            ConfigManager.SetSetting(SettingName.Producteev_Tour_shown, true.ToString());
            _instance.Dispose();
            _instance = null;
        }
    }
}
