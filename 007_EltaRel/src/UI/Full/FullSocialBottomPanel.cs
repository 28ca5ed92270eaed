/*
 * Hosts a row of up to three feed tabs above a FullSocialContactFeedsControl and keeps the
 * selected tab and the shown feed view in step. Clicks, and automation requests for this window,
 * go through ChangeCurrentFeedsTab, which restyles the tabs and passes the chosen tab's Tag index
 * to the feeds control. Which optional tabs are shown follows the SuperSearchEnabled capability
 * and the activation of public social accounts. A change to either triggers a new layout, and if
 * the tab that disappeared was selected, the selection falls back to _minevioLabel. The
 * constructor's event subscriptions are removed again in Dispose.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

using SolvaTra.Common;
using SolvaTra.Common.Config;
using SolvaTra.Common.Config.Account;
using Account = SolvaTra.Common.Config.Account;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;

using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.CustomRegions;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Events.Automation;
using SolvaTra.Outlook.Common.Social;
using SolvaTra.Outlook.Common.Strings;

using CommonUI;
using CommonUI.LightUi;

namespace EltaRel.UI.Full
{
    internal sealed class FullSocialBottomPanel : Control
    {
        #region Private members

        /// <summary>
        /// Supplies WindowHandle, which is used both to fetch the data context and to filter
        /// automation requests meant for other explorer windows.
        /// </summary>
        private readonly ExplorerCustomRegionControlBase _region;

        private readonly SocialBarDataContext _dataContext;

        private readonly LightLabel _minevioLabel;
        private readonly LightLabel _publicLabel;
        private readonly LightLabel _outlookLabel;
        private readonly FullSocialContactFeedsControl _contactFeedsControl;
        /// <summary>
        /// Cached brush for the tab strip background, rebuilt by GetGradient whenever the strip
        /// rectangle changes and disposed in Dispose.
        /// </summary>
        private LinearGradientBrush _buttonsGradient;
        /// <summary>
        /// The selected tab, always one of the three labels; it starts as _minevioLabel, which is
        /// the only label built with the selected font and color below.
        /// </summary>
        private LightLabel _currentFeedsTab;

        #endregion

        public FullSocialBottomPanel(ExplorerCustomRegionControlBase region)
        {
            ArgChecker.AssertArgNotNull(region, "region");

            _region = region;
            DoubleBuffered = true;
            BackColor = Color.White;

            // Each label's Tag is the index handed to SelectDataControl, so 0, 1 and 2 must match
            // that method's cases and the order of the tabs array in OnAutomationSelectStreamTab.
            _minevioLabel = new LightLabel(this, OStrings.O_SocialBar_Full_BottomPanel_MinevioTab_Label, RenderUtils.Segoe10Bold,
                OutlookUiUtils.TabSelectedColor, false)
            {
                AutoSize = false,
                Alignment = ContentAlignment.MiddleCenter,
                Tag = 0 // Used to store the index of the data control associated to the tab
            };
            _minevioLabel.Click += OnMinevioLabelClick;

            _publicLabel = new LightLabel(this, OStrings.O_SocialBar_Full_BottomPanel_PublicTab_Label, RenderUtils.Segoe10,
                OutlookUiUtils.TabColor, true)
            {
                AutoSize = false,
                Alignment = ContentAlignment.MiddleCenter,
                Tag = 1 // Used to store the index of the data control associated to the tab
            };
            _publicLabel.Click += OnPublicLabelClick;

            _outlookLabel = new LightLabel(this, OStrings.O_SocialBar_Full_BottomPanel_OutlookTab_Label, RenderUtils.Segoe10,
                OutlookUiUtils.TabColor, true)
            {
                AutoSize = false,
                Alignment = ContentAlignment.MiddleCenter,
                Tag = 2 // Used to store the index of the data control associated to the tab
            };
            _outlookLabel.Click += OnOutlookLabelClick;
            _currentFeedsTab = _minevioLabel;
            // Tab visibility is only read here at startup; later changes arrive through
            // OnSuperSearchEnableChanged and OnPublicAccountEnableChanged.
            _outlookLabel.Visible = OutlookContext.Context.Capabilities.SuperSearchEnabled.GetValueOrDefault();

            Tuple<bool, bool> socialActivations = OutlookUiUtils.CheckPublicSocialAccountsActivated();
            // The public tab is shown when either flag returned by
            // CheckPublicSocialAccountsActivated is true; OnPublicAccountEnableChanged repeats the
            // same test.
            _publicLabel.Visible = socialActivations.Item1 || socialActivations.Item2;

            _dataContext = OutlookContext.Context.SocialManager.GetDataContext(_region.WindowHandle);

            _contactFeedsControl = new FullSocialContactFeedsControl(_dataContext, _region.WindowHandle);
            Controls.Add(_contactFeedsControl);

            // These are context-wide and AccountsConfigManager events, so they keep a reference to
            // this panel until Dispose removes the handlers.
            OutlookContext.Context.GetEventHolder<SuperSearchEnableChangedEventArgs>().Event += OnSuperSearchEnableChanged;
            AccountsConfigManager.DetectedAccountAdded += OnAccountAdded;
            AccountsConfigManager.DetectedAccountDeleted += OnAccountRemoved;
            OutlookContext.Context.GetEventHolder<AutomationSelectStreamTabEventArgs>().Event += OnAutomationSelectStreamTab;
        }

        #region Private methods

        /// <summary>
        /// Feed tabs by index: 0 the service, 1 public networks, 2 mail; a tab that is not offered is not selected.
        /// </summary>
        private void OnAutomationSelectStreamTab(object sender, AutomationSelectStreamTabEventArgs e)
        {
            // Array order must match the Tag values set in the constructor.
            var tabs = new[] { _minevioLabel, _publicLabel, _outlookLabel };
            // Requests for another explorer window, an out-of-range index or a hidden tab are
            // ignored; for example, TabIndex 2 while super search is disabled does nothing.
            if (e.SenderExplorerId == _region.WindowHandle && e.TabIndex >= 0 && e.TabIndex < tabs.Length && tabs[e.TabIndex].Visible)
            {
                ChangeCurrentFeedsTab(tabs[e.TabIndex]);
            }
        }

        private void OnMinevioLabelClick(LightComponent control, LightMouseEventArgs e)
        {
            ChangeCurrentFeedsTab(_minevioLabel);
        }

        private void OnPublicLabelClick(LightComponent control, LightMouseEventArgs e)
        {
            ChangeCurrentFeedsTab(_publicLabel);
        }

        private void OnOutlookLabelClick(LightComponent control, LightMouseEventArgs e)
        {
            ChangeCurrentFeedsTab(_outlookLabel);
        }

        private void ChangeCurrentFeedsTab(LightLabel tabLabel)
        {
            // Choosing the tab that is already selected returns at once, without any data refresh
            // or relayout.
            if (_currentFeedsTab != tabLabel)
            {
                LightLabel oldFeedsTab = _currentFeedsTab;
                _currentFeedsTab = tabLabel;

                _currentFeedsTab.Font = RenderUtils.Segoe10Bold;
                _currentFeedsTab.Color = OutlookUiUtils.TabSelectedColor;
                _currentFeedsTab.HandleMouse = false;

                oldFeedsTab.Font = RenderUtils.Segoe10;
                oldFeedsTab.Color = OutlookUiUtils.TabColor;
                oldFeedsTab.HandleMouse = true;

                // Tag holds a boxed int, hence the cast; the feeds control maps 0, 1 and 2 to its
                // three feed views.
                _contactFeedsControl.SelectDataControl((int)_currentFeedsTab.Tag);
                PerformLayout();
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            // Fills the tab row, which is as tall as _minevioLabel, inside the one-pixel outer
            // border drawn at the end.
            graphics.FillRectangle(GetGradient(), 1, 1, Width - 2, _minevioLabel.Height);
            graphics.DrawLine(RenderUtils.BorderPen, 1, _minevioLabel.Bottom, Width - 2, _minevioLabel.Bottom);

            // MinevioPublic Seperator
            if (_publicLabel.Visible || _outlookLabel.Visible)
            {
                graphics.DrawLine(RenderUtils.BorderPen, _minevioLabel.Right + 1, 1, _minevioLabel.Right + 1, _minevioLabel.Bottom);
                graphics.DrawLine(Pens.White, _minevioLabel.Right, 1, _minevioLabel.Right, _minevioLabel.Bottom - 1);
            }

            // A second separator is needed only when both optional tabs are shown; with just one
            // of them, the separator after _minevioLabel is enough.
            if (_publicLabel.Visible && _outlookLabel.Visible)
            {

                graphics.DrawLine(RenderUtils.BorderPen, _publicLabel.Right + 1, 1, _publicLabel.Right + 1, _publicLabel.Bottom);
                graphics.DrawLine(Pens.White, _publicLabel.Right, 1, _publicLabel.Right, _publicLabel.Bottom - 1);

            }

            // Drawn last so the outer border sits over the gradient and the separators.
            graphics.DrawRectangle(Pens.LightGray, 0, 0, Width - 1, Height - 1);

            base.OnPaint(e);
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            // Splits the width among the visible tabs; with Width 302, three tabs get (302 - 2) /
            // 3 = 100 each, two tabs get 151, and _minevioLabel alone gets 302.
            int tabWidth = _publicLabel.Visible ? _outlookLabel.Visible ? (Width - 2) / 3 : Width / 2 : _outlookLabel.Visible ? Width / 2 : Width;

            _minevioLabel.Location = new Point(1, 1);
            // The height is 30 scaled for DPI; the other tabs copy it, and OnPaint and GetGradient
            // use it as the strip height.
            _minevioLabel.Size = new Size(tabWidth, HiDpiUtils.ScaleValue(30));
            _minevioLabel.PerformLayout();

            // Each tab starts one pixel after the previous Right, leaving the column where OnPaint
            // draws the separator; a first tab at x = 1 with width 100 has Right 101, so the next
            // starts at 102.
            int offset = _minevioLabel.Right + 1;
            if (_publicLabel.Visible)
            {
                _publicLabel.Location = new Point(offset, 1);
                _publicLabel.Size = new Size(tabWidth, _minevioLabel.Height);
                _publicLabel.PerformLayout();
                offset = _publicLabel.Right + 1;
            }

            if (_outlookLabel.Visible)
            {
                _outlookLabel.Location = new Point(offset, 1);
                _outlookLabel.Size = new Size(tabWidth, _minevioLabel.Height);
                _outlookLabel.PerformLayout();
            }

            // Places the feeds control two pixels below the tab row, clearing the border line
            // drawn at _minevioLabel.Bottom, and stretches it over the remaining height.
            _contactFeedsControl.Location = new Point(1, _minevioLabel.Bottom + 2);
            _contactFeedsControl.Size = new Size(Width - 2, Height - _contactFeedsControl.Top);

            base.OnLayout(e);
        }

        private LinearGradientBrush GetGradient()
        {
            var rectangle = new Rectangle(1, 1, Width - 2, _minevioLabel.Height);
            // A new brush is built only when none exists yet or the strip rectangle has changed,
            // for example after a resize; otherwise every paint reuses the same brush.
            if (_buttonsGradient == null || _buttonsGradient.Rectangle != rectangle)
            {
                _buttonsGradient.SafeDispose();
                _buttonsGradient = new LinearGradientBrush(rectangle, Color.White,
                    Color.FromArgb(242, 242, 242), 90f);
            }
            return _buttonsGradient;
        }

        private void OnSuperSearchEnableChanged(object sender, SuperSearchEnableChangedEventArgs e)
        {
            // Acts only when visibility really changes.
            if (e.Enabled != _outlookLabel.Visible)
            {
                _outlookLabel.Visible = e.Enabled;
                // If the hidden tab was selected, switching to _minevioLabel performs the layout
                // and repaint itself; otherwise they are done here, because a changed tab count
                // changes tabWidth.
                if (_currentFeedsTab == _outlookLabel)
                {
                    ChangeCurrentFeedsTab(_minevioLabel);
                }
                else
                {
                    PerformLayout();
                    Invalidate();
                }
            }
        }

        #region Activation handling

        private void OnAccountRemoved(object sender, AccountSettingDeletedEventArgs e)
        {
            // Only PersonalConnect and SharedConnect accounts affect the public tab; added or
            // removed accounts of other types are ignored.
            if (e.Account.AccountType == Account.AccountType.PersonalConnect ||
                e.Account.AccountType == Account.AccountType.SharedConnect)
            {
                OnPublicAccountEnableChanged();
            }
        }

        private void OnAccountAdded(object sender, AccountSettingAddedEventArgs e)
        {
            if (e.Account.AccountType == Account.AccountType.PersonalConnect ||
                e.Account.AccountType == Account.AccountType.SharedConnect)
            {
                OnPublicAccountEnableChanged();
            }
        }

        private void OnPublicAccountEnableChanged()
        {
            // Recomputes activation from the current state rather than from the single account in
            // the event, using the same either-flag test as the constructor.
            Tuple<bool, bool> socialActivations = OutlookUiUtils.CheckPublicSocialAccountsActivated();

            bool isPublicFeedsEnabled = socialActivations.Item1 || socialActivations.Item2;
            if (isPublicFeedsEnabled != _publicLabel.Visible)
            {
                _publicLabel.Visible = isPublicFeedsEnabled;
                if (_currentFeedsTab == _publicLabel)
                {
                    ChangeCurrentFeedsTab(_minevioLabel);
                }
                else
                {
                    PerformLayout();
                    Invalidate();
                }
            }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Removes exactly the four subscriptions made in the constructor.
                OutlookContext.Context.GetEventHolder<SuperSearchEnableChangedEventArgs>().Event -= OnSuperSearchEnableChanged;
                AccountsConfigManager.DetectedAccountAdded -= OnAccountAdded;
                AccountsConfigManager.DetectedAccountDeleted -= OnAccountRemoved;
                OutlookContext.Context.GetEventHolder<AutomationSelectStreamTabEventArgs>().Event -= OnAutomationSelectStreamTab;
                _buttonsGradient.SafeDispose();
            }
            base.Dispose(disposing);
        }

        #endregion
    }
}
