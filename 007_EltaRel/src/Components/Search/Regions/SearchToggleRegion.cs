/*
 * Hosts a right-to-left checkbox that switches between super search and the older search bar,
 * shows a branding logo when wide enough, and keeps an indexing progress hook while super search
 * is enabled. A click in the text strip, an invoke-search event or an automation event calls
 * ToggleSuperSearchActive, which raises a cancellable changing event and then a changed event. The
 * checkbox state and the saved setting change only in OnContextSearchProviderChange, because
 * AutoCheck is off. Painting draws a gradient or white background, lets the hook paint, and on
 * Office version 12 draws borders with a theme-coloured pen. ControlDispose removes every
 * subscription the constructor adds.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using CommonUI;
using SolvaTra.Common.Config;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.CustomRegions;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Events.Search;
using SolvaTra.Outlook.Common.Strings;
using EltaRel.Components.Automation.Events;
using ThemeHelper = Office.Common.ThemeHelper;

namespace EltaRel.Components.Search.Regions
{
    public class SearchToggleRegion : ExplorerCustomRegionControlBase
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Added to the measured text width to give CheckBoxTextWidth, the strip in which clicks
        /// toggle and the cursor becomes a hand.
        /// </summary>
        private const int CheckBoxWidthWithoutText = 26;
        /// <summary>
        /// Added to the text width to give the checkbox width at or below which the logo is hidden.
        /// </summary>
        private const int MinimumCheckBoxWidthWithLogoWithoutText = 106;
        
        /// <summary>
        /// Measured once in the constructor; e.g. text measuring 94 px gives a 120 px clickable
        /// strip and a 200 px logo threshold.
        /// </summary>
        private readonly int _textWidth;

        protected override ILog Log
        {
            get { return _log; }
        }

        private IndexingProgressHookControl _indexingProgressControl;
        private IContainer components;
        private CheckBox _toggleProviderCheckBox;
        private ToolTip _toolTip;
        /// <summary>
        /// Last known active state; ToggleSuperSearchActive compares against it so a toggle to the
        /// current state raises nothing.
        /// </summary>
        private bool _currentToSolvaTra = true;
        private Image _backgroundImage;
        /// <summary>
        /// Starts transparent and only gets a visible colour when the Office version is 12.
        /// </summary>
        private readonly Pen _penForBorder = new Pen(Color.Transparent);

        public SearchToggleRegion() : base("SearchToggle")
        {
            SuspendLayout();
            InitializeComponent();
            _toggleProviderCheckBox.Text = OStrings.O_SuperSearch_UseSuperSearch_ChkBox;
            HiDpiUtils.ScaleHeight(this);
            // The capability is nullable; null is treated as disabled, so no hook is created.
            if (OutlookContext.Context.Capabilities.SuperSearchEnabled ?? false)
            {
                _indexingProgressControl = new IndexingProgressHookControl(this, _toggleProviderCheckBox, _toolTip, true);
            }

            _backgroundImage = OutlookContext.Context.BrandingManager.PoweredByImage;
            // The stored setting is the inverse of the checkbox: Ex_UseOldSearchBar true means the
            // checkbox starts unchecked, and a missing setting defaults to true.
            _currentToSolvaTra = !ConfigManager.IsSettingTrue(SettingName.Ex_UseOldSearchBar, true);
            _toggleProviderCheckBox.Checked = _currentToSolvaTra;
            // Measured after the localized text is assigned, so both derived widths follow the
            // displayed string.
            var textSize = TextRenderer.MeasureText(_toggleProviderCheckBox.Text, _toggleProviderCheckBox.Font);
            _textWidth = textSize.Width;
            Set2007BorderPenColor();

            OutlookContext.Context.GetEventHolder<SuperSearchActiveChangedEventArgs>().Event += OnContextSearchProviderChange;
            OutlookContext.Context.GetEventHolder<SuperSearchEnableChangedEventArgs>().Event += OnSuperSearchEnableChangedEvent;
            OutlookContext.Context.GetEventHolder<InvokeSearchEventArgs>().Event += OnInvokeSearchEvent;
            OutlookContext.Context.GetEventHolder<BrandingChangedEventArgs>().Event += OnBrandingChangedEvent;
            OutlookContext.Context.GetEventHolder<OfficeThemeChangedEventArgs>().Event += OnThemeChangedEvent;
            OutlookContext.Context.GetEventHolder<AutomationToggleSuperSearchEventArgs>().Event += OnAutomationToggleSearch;
            ResumeLayout();
        }

        protected int CheckBoxTextWidth

        {
            get { return CheckBoxWidthWithoutText + _textWidth; }
        }

        protected int MinimumCheckBoxWidthWithLogo
        {
            get { return MinimumCheckBoxWidthWithLogoWithoutText + _textWidth; }
        }

        private void OnThemeChangedEvent(object sender, OfficeThemeChangedEventArgs e)
        {
            Set2007BorderPenColor();
            Invalidate();
        }

        private void OnSuperSearchEnableChangedEvent(object sender, SuperSearchEnableChangedEventArgs args)
        {
            if (args.Enabled)
            {
                if (_indexingProgressControl == null)
                    _indexingProgressControl = new IndexingProgressHookControl(this, this, _toolTip, true);
            }
            else
            {
                if (_indexingProgressControl != null)
                {
                    _indexingProgressControl.Dispose();
                    _indexingProgressControl = null;
                }
            }
            
        }

        private void OnContextSearchProviderChange(object sender, SuperSearchActiveChangedEventArgs e)
        {
            // A zero sender id applies the change to every window.
            if ((IntPtr)WindowHandle == e.SenderExplorerId || e.SenderExplorerId == IntPtr.Zero)
            {
                _currentToSolvaTra = e.SuperSearchActive;
                _toggleProviderCheckBox.Checked = e.SuperSearchActive;
                // The setting is stored inverted: an active state of true saves "False".
                ConfigManager.SetSetting(SettingName.Ex_UseOldSearchBar, (!_currentToSolvaTra).ToString(CultureInfo.InvariantCulture));
            }
        }

        /// <summary>
        /// Handles MouseClick despite its name; only clicks whose X is less than CheckBoxTextWidth
        /// toggle, clicks further right do nothing.
        /// </summary>
        private void OnToggleProviderCheckBoxCheckedChanged(object sender, MouseEventArgs e)
        {
            if (e.X < CheckBoxTextWidth)
            {
                ToggleSuperSearchActive();
            }
        }

        private void OnInvokeSearchEvent(object sender, InvokeSearchEventArgs e)
        {
            // Only an unchecked box triggers a toggle, so an invoke search switches super search
            // on and never off.
            if (!_toggleProviderCheckBox.Checked)
            {
                ToggleSuperSearchActive();
            }
        }

        private void ToggleSuperSearchActive()
        {
            // With AutoCheck off the click has not changed Checked, so the target is the opposite
            // of what is displayed.
            bool activate = !_toggleProviderCheckBox.Checked;
            // Nothing is raised when the target already equals the last known state.
            if (_currentToSolvaTra != activate)
            {
                SuperSearchActiveChangingEventArgs changingArgs = new SuperSearchActiveChangingEventArgs(activate, WindowHandle);
                OutlookContext.Context.Invoke(this, changingArgs);

                // Any handler setting Cancel on the changing event stops the changed event,
                // leaving state and setting untouched.
                if (!changingArgs.Cancel)
                {
                    OutlookContext.Context.Invoke(this, new SuperSearchActiveChangedEventArgs(activate, WindowHandle));
                }
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            try
            {
                // An empty clip rectangle skips all drawing, including the base paint.
                if (!e.ClipRectangle.IsEmpty)
                {
                    // 2013 changed errand - using white in all themes
                    if (!SolvaTraContext.Is2013OrAbove())
                    {
                        Color color1 = ThemeHelper.GetGrandiantColor1();
                        Color color2 = ThemeHelper.GetGrandiantColor2();
                        using (var brush = new LinearGradientBrush(ClientRectangle, color1, color2, LinearGradientMode.Vertical))
                        {
                            e.Graphics.FillRectangle(brush, ClientRectangle);
                        }
                    }
                    else
                    {
                        e.Graphics.FillRectangle(Brushes.White, ClientRectangle);
                    }

                    // The hook paints after the background so its output is not covered.
                    if (_indexingProgressControl != null)
                        _indexingProgressControl.OnPaint(e);

                    if (OutlookContext.Context.OfficeVersion == 12)
                    {
                        // Draws right, left and top edges only, using the clip rectangle's width
                        // and height as end coordinates.
                        e.Graphics.DrawLine(_penForBorder, e.ClipRectangle.Width - 1, e.ClipRectangle.Y,
                                            e.ClipRectangle.Width - 1, e.ClipRectangle.Height);
                        e.Graphics.DrawLine(_penForBorder, e.ClipRectangle.X, e.ClipRectangle.Y, e.ClipRectangle.X,
                                            e.ClipRectangle.Height);
                        e.Graphics.DrawLine(_penForBorder, e.ClipRectangle.X, e.ClipRectangle.Y,
                                            e.ClipRectangle.Width - 1, e.ClipRectangle.Y);
                    }
                    base.OnPaint(e);
                }
            }
            catch (Exception ex)
            {
                // Paint exceptions are logged and swallowed rather than propagated.
                _log.Error("Exception in paint", ex);
            }
        }

        private void Set2007BorderPenColor()
        {
            // For other versions the pen colour is left as it is.
            if (OutlookContext.Context.OfficeVersion == 12)
            {
                switch (OutlookContext.Context.ColorTheme)
                {
                    case OfficeColorTheme.Silver:
                        _penForBorder.Color = Color.FromArgb(111, 112, 116);
                        break;
                    case OfficeColorTheme.Black:
                        _penForBorder.Color = Color.FromArgb(76, 83, 92);
                        break;
                    default:
                        _penForBorder.Color = Color.FromArgb(101, 147, 207);
                        break;
                }
            }
        }

        protected override void ControlDispose()
        {
            OutlookContext.Context.GetEventHolder<SuperSearchActiveChangedEventArgs>().Event -= OnContextSearchProviderChange;
            OutlookContext.Context.GetEventHolder<SuperSearchEnableChangedEventArgs>().Event -= OnSuperSearchEnableChangedEvent;
            OutlookContext.Context.GetEventHolder<InvokeSearchEventArgs>().Event -= OnInvokeSearchEvent;
            OutlookContext.Context.GetEventHolder<BrandingChangedEventArgs>().Event -= OnBrandingChangedEvent;
            OutlookContext.Context.GetEventHolder<OfficeThemeChangedEventArgs>().Event -= OnThemeChangedEvent;
            OutlookContext.Context.GetEventHolder<AutomationToggleSuperSearchEventArgs>().Event -= OnAutomationToggleSearch;
            // The hook is disposed but the field keeps its reference.
            _penForBorder.SafeDispose();
            if (_indexingProgressControl != null)
                _indexingProgressControl.Dispose();
        }

        private void OnBrandingChangedEvent(object sender, BrandingChangedEventArgs themeChangedEventArgs)
        {
            // Kept in the field so the resize handler can restore the logo after hiding it.
            _backgroundImage = OutlookContext.Context.BrandingManager.PoweredByImage;
            _toggleProviderCheckBox.BackgroundImage = _backgroundImage;
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (e.X < CheckBoxTextWidth)
            {
                _toggleProviderCheckBox.Cursor = Cursors.Hand;
            }
            else
            {
                _toggleProviderCheckBox.Cursor = Cursors.Default;
            }
        }
        /// <summary>
        /// Removing the logo when it's too small for it.
        /// </summary>
        /// <param name="sender">The source of the event</param>
        /// <param name="e">empty event args</param>
        private void OnSearchToggleForm_Resize(object sender, EventArgs e)
        {
            // With 94 px text the threshold is 200: a width of 200 hides the logo, 201 shows it.
            if (_toggleProviderCheckBox.Width <= MinimumCheckBoxWidthWithLogo)
            {
                _toggleProviderCheckBox.BackgroundImage = null;
            }
            else
            {
                _toggleProviderCheckBox.BackgroundImage = _backgroundImage;
            }
        }

        private void OnAutomationToggleSearch(object sender, AutomationToggleSuperSearchEventArgs e)
        {
            // Toggles as a click does: the changing and changed events switch the mode and save
            // the setting.
            ToggleSuperSearchActive();
        }

        protected override void Dispose(bool disposing)
        {
            // The container owns the tooltip, so disposing it disposes the tooltip too.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs before the constructor sets _backgroundImage, so the checkbox starts with no image;
        /// the constructor then replaces the text with the localized string and Checked with the
        /// saved setting.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this._toggleProviderCheckBox = new System.Windows.Forms.CheckBox();
            this._toolTip = new System.Windows.Forms.ToolTip(this.components);
            this.SuspendLayout();

            // Set _toggleProviderCheckBox
            this._toggleProviderCheckBox.AutoCheck = false;
            this._toggleProviderCheckBox.BackColor = Color.Transparent;
            this._toggleProviderCheckBox.BackgroundImage = this._backgroundImage;
            this._toggleProviderCheckBox.BackgroundImageLayout = ImageLayout.None;
            this._toggleProviderCheckBox.CheckAlign = ContentAlignment.TopRight;
            this._toggleProviderCheckBox.Checked = true;
            this._toggleProviderCheckBox.CheckState = CheckState.Checked;
            this._toggleProviderCheckBox.Cursor = Cursors.Default;
            this._toggleProviderCheckBox.Dock = DockStyle.Fill;
            this._toggleProviderCheckBox.Location = new System.Drawing.Point(0, 0);
            this._toggleProviderCheckBox.MinimumSize = new System.Drawing.Size(120, 0);
            this._toggleProviderCheckBox.Name = "_toggleProviderCheckBox";
            this._toggleProviderCheckBox.Padding = new System.Windows.Forms.Padding(5, 4, 0, 0);
            this._toggleProviderCheckBox.RightToLeft = RightToLeft.Yes;
            this._toggleProviderCheckBox.Size = new System.Drawing.Size(295, 25);
            this._toggleProviderCheckBox.TabIndex = 0;
            this._toggleProviderCheckBox.Text = "Use Super Search";
            this._toggleProviderCheckBox.CheckAlign = ContentAlignment.TopRight;
            this._toggleProviderCheckBox.TextAlign = ContentAlignment.TopRight;
            this._toggleProviderCheckBox.UseVisualStyleBackColor = false;
            this._toggleProviderCheckBox.MouseClick += this.OnToggleProviderCheckBoxCheckedChanged;
            this._toggleProviderCheckBox.MouseMove += this.OnMouseMove;

            // Set _toolTip
            this._toolTip.AutoPopDelay = 95000;
            this._toolTip.InitialDelay = 200;
            this._toolTip.ReshowDelay = 100;
            this._toolTip.ToolTipTitle = "Indexing";

            // Set form
            this.ClientSize = new System.Drawing.Size(295, 25);
            this.Controls.Add(this._toggleProviderCheckBox);
            this.Cursor = Cursors.Hand;
            this.Name = "SearchToggleRegion";
            this.Text = "SearchToggleRegion";
            this.Resize += new EventHandler(this.OnSearchToggleForm_Resize);
            this.ResumeLayout(false);
        }
    }
}
