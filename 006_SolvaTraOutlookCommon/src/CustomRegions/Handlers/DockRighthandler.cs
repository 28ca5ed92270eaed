/*
 * Hosts a custom region docked on the right of an Outlook explorer window: a custom task pane
 * holds the space, and the region's own control is reparented into the explorer window and laid
 * over that pane. Injection finds the top dock window, sizes and places the control, then creates
 * the pane. The dock-right window is subclassed once it has a child, either straight away or from
 * a 50 ms retry timer. After that, position-changing messages on that window move the control, and
 * before 2013 a hand-made splitter, to fill the pane. A one-shot timer then writes the settled
 * pane width to the shared Outlook cache, and later injections start at that width.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using CommonUI;
using CommonUI.Misc;
using SolvaTra.Common.Context;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Win32;
using SolvaTra.Outlook.Common.CustomRegions.Entities;
using SolvaTra.Outlook.Common.Entities;
using SolvaTra.Outlook.Common.Interop;
using Office.Common;
using Office.Common.Interop.CTP;

using CTP = global::Office.Common.Interop.CTP;

namespace SolvaTra.Outlook.Common.CustomRegions.Handlers
{
    internal sealed class DockRightHandler : ExplorerCustomRegionHandlerBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Created only on versions before 2013, in ShowCustomRegion. While it is null,
        /// GetRegionExtraWidth falls back to a scaled 4 pixels.
        /// </summary>
        private Control _splitterControl;
        /// <summary>
        /// Rescheduled on every recorded width change, so it fires 300 ms after the last change. A
        /// whole drag therefore leads to one cache write.
        /// </summary>
        private readonly System.Threading.Timer _overlappedPreventTimer;
        /// <summary>
        /// Restarted each time the top dock window is missing. While it runs under 3000 ms,
        /// injection does nothing even if the dock window has appeared.
        /// </summary>
        private Stopwatch _waitHandleVisibleWatch;
        private Timer _initRegionTimer;

        private CustomTaskPane _ctp;
        /// <summary>
        /// -1 means no width has been seen yet, so the first position change wider than 180 is
        /// always recorded.
        /// </summary>
        private int _lastFullPanelWidth;

        protected override ILog Log
        {
            get { return Logger; }
        }

        public DockRightHandler(CustomRegionsManager manager, ExplorerCustomRegionTemplateItem template, IExplorer explorer, IntPtr explorerHandle) 
            : base(manager, template, explorer, explorerHandle)
        {
            _lastFullPanelWidth = -1;

            // Removing Calendar from the ignored folders lets this region show in the calendar.
            _ignoredFolders.Remove(OutlookFolderIdentity.Calendar);
            // Created with no due time, so it never fires until Change is called.
            _overlappedPreventTimer = new System.Threading.Timer(OverlappedPreventTimerTick);
        }

        public override void UpdateCustomRegionRectangle()
        {

            if (_ctp != null)
            {
                // The pane is wider than the control by the splitter width, so the control keeps
                // its full width beside the splitter strip.
                _ctp.Width = _control.Width + GetRegionExtraWidth();
            }

            base.UpdateCustomRegionRectangle();
        }

        protected override bool InjectCustomRegionInner()
        {
            var windowHandle = Win32Helper.FindChildWindow(WindowHandle, "MsoDockTop", null, 0, false);

            if (windowHandle != IntPtr.Zero)
            {
                // Both a fresh handler (no watch) and one whose last miss is over 3000 ms old go
                // on to inject.
                if (_waitHandleVisibleWatch == null || _waitHandleVisibleWatch.ElapsedMilliseconds > 3000)
                {
                    CreateRegionControlInstance();
                    CheckShouldBeVisible();

                    var winPos = Win32Helper.GetWindowsPos(windowHandle);
                    var mainWindowPos = Win32Helper.GetWindowsPos(WindowHandle);

                    var panelWidth = OutlookContext.Context.OutlookCache.FullSocialPaneWidth;
                    // Width is the cached pane width, or 280 when none is cached. Example height:
                    // main window cy 900, dock at y 100 with cy 60 gives 900 - 100 - 60 - 24 =
                    // 716.
                    _control.Size = new Size(panelWidth > 0 ? panelWidth : 280, mainWindowPos.cy - winPos.y - winPos.cy - 24); // 24 is window border
                    // Puts the control against the explorer's right edge, 2 pixels in, just below
                    // the top dock.
                    _control.Location = new Point(mainWindowPos.cx - _control.Width - 2, winPos.y + winPos.cy);

                    User32.SetParent(_control.Handle, WindowHandle);
                    User32.BringWindowToTop(_control.Handle);

                    // If no pane is returned, the method falls through to return false and
                    // injection is attempted again on a later call.
                    _ctp = _manager.CustomTaskPaneManager.AddCustomTaskPane(_outlookWindow);
                    if (_ctp != null)
                    {
                        _ctp.VisibleStateChange += _ctp_VisibleStateChange;

                        _ctp.DockPosition = CTPDockPosition.msoCTPDockPositionRight;
                        _ctp.DockPositionRestrict = CTPDockPositionRestrict.msoCTPDockPositionRestrictNoChange;
                        _ctp.Width = _control.Width + GetRegionExtraWidth();

                        ((Control)(object)_ctp.ContentControl).Visible = true;

                        // If the control is already visible, the visibility handler is run now so
                        // that the pane, splitter and subclassing follow that state.
                        if (_control.Visible)
                        {
                            OnCustomRegionVisibleChanged(null, null);
                        }

                        if (_waitHandleVisibleWatch != null)
                            _waitHandleVisibleWatch.Stop();

                        // Clearing the watch means a later injection is not held back by the 3000
                        // ms gate.
                        _waitHandleVisibleWatch = null;
                        return true;
                    }
                }
            }
            else
            {
                _waitHandleVisibleWatch = Stopwatch.StartNew();
            }

            return false;
        }

        private void _ctp_VisibleStateChange(CustomTaskPane sender)
        {
            // Keeps the reparented control above the pane's content whenever the pane is shown or
            // hidden.
            User32.BringWindowToTop(_control.Handle);
        }

        protected override void OnCustomRegionVisibleChanged(object sender, EventArgs e)
        {
            if (_ctp != null)
            {
                if (_splitterControl != null)
                {
                    _splitterControl.Visible = _control.Visible;
                }

                // On 2013 and above the pane's visibility is queued through InvokeFormAsync. If
                // the pane is not visible yet, ShowCustomRegion below fails and the retry timer
                // takes over.
                if (SolvaTraContext.Is2013OrAbove())
                {
                    OutlookContext.Context.InvokeFormAsync(() =>
                    {
                        _ctp.Visible = _control.Visible;
                    });
                }
                else
                {
                    _ctp.Visible = _control.Visible;
                }

                if (!ShowCustomRegion())
                {
                    Logger.Info("Failed to inject dock right on first show, start retry timer...");
                    // Only one retry timer exists at a time. It ticks every 50 ms until
                    // ShowCustomRegion succeeds or the handler is disposed.
                    if (_initRegionTimer == null)
                    {
                        _initRegionTimer = new Timer();
                        _initRegionTimer.Tick += _initRegionTimer_Tick;
                        _initRegionTimer.Interval = 50;
                        _initRegionTimer.Start();
                    }
                    return;
                }

                if (_ctp.Width < 170)
                {
                    _ctp.Width = 170; //微软后面的窗口比最少170还窄的话会有点变形
                }
            }
        }

        private bool ShowCustomRegion()
        {
            // Works at most once: once SubclassHandle is set, later calls only report success. It
            // also needs the pane to be visible already.
            if (_ctp != null && _ctp.Visible && SubclassHandle == IntPtr.Zero)
            {
                var regionHandle = CustomRegionLocationHelper.GetDockRightHandle(_windowHandle);
                // The dock-right window counts as ready only once it has a child window.
                if (User32.GetWindow(regionHandle, GW.GW_CHILD) != IntPtr.Zero) 
                {
                    Logger.DebugFormat("Inject custom region now... [0x{0}] [{1}]", regionHandle.ToString("x"), _template.ControlType.Name);

                    SubclassHandle = regionHandle;

                    _parentHandle = WindowHandle;

                    if (!SolvaTraContext.Is2013OrAbove())
                    {
                        // Splitter for versions before 2013: scaled 4 pixels wide, coloured by
                        // theme, with a vertical-split cursor, and parented to the explorer window
                        // next to the control.
                        _splitterControl = new Control();
                        _splitterControl.BackColor = GetSplitterBackgroundColor();
                        _splitterControl.Width = HiDpiUtils.ScaleValue(4);
                        _splitterControl.Cursor = Cursors.VSplit;
                        _splitterControl.Visible = _control.Visible;
                        _splitterControl.MouseDown += _splitter_MouseDown;
                        User32.SetParent(_splitterControl.Handle, _parentHandle);
                    }

                    WindowsPositionHelper.ForceRegionResize(SubclassHandle);
                }
            }

            return SubclassHandle != IntPtr.Zero;
        }

        void _initRegionTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // Exceptions are logged rather than thrown, so the timer keeps retrying.
                if (ShowCustomRegion())
                {
                    Logger.Info("Inject dock right region successful in retry timer.");
                    _initRegionTimer.SafeDispose(true);
                    _initRegionTimer = null;
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception in inject retry timer of dock right region", ex);
            }
        }

        protected override IntPtr OnSubclassCallWndProc(IntPtr hwnd, int uMsg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (uMsg)
            {
                case 0x46: //WM_WINDOWPOSCHANGING
                    var pos = Win32Helper.ReadWindowPosFromPtr(lParam);
                    // Zero-width position changes are ignored, so the control is not collapsed.
                    // Example: x 1000, cx 300 and an extra width of 4 put the splitter at 1000 and
                    // the control at 1004 with width 296.
                    if (pos.cx > 0)
                    {
                        var rect = new Rectangle(pos.x, pos.y, pos.cx, pos.cy);
                        _control.Left = pos.x + GetRegionExtraWidth();
                        _control.Top = pos.y;
                        _control.Size = new Size(rect.Width - GetRegionExtraWidth(), rect.Height);
                        if (_splitterControl != null)
                        {
                            _splitterControl.Left = pos.x;
                            _splitterControl.Top = pos.y;
                            _splitterControl.Height = rect.Height;
                        }
                        // Widths of 180 or less are never recorded or written to the cache.
                        if (_lastFullPanelWidth != rect.Width && rect.Width > 180)
                        {
                            _lastFullPanelWidth = rect.Width;
                            _overlappedPreventTimer.Change(300, int.MaxValue);
                        }
                    }
                    break;
                case 0x47: //WM_WINDOWPOSCHANGED
                    // After each move, lifts the control and the splitter above the pane content
                    // and repaints them.
                    User32.BringWindowToTop(_control.Handle);
                    if (_splitterControl != null)
                    {
                        User32.BringWindowToTop(_splitterControl.Handle);
                    }

                    _control.Refresh();
                    if (_splitterControl != null)
                    {
                        _splitterControl.Refresh();
                    }
                    break;
            }

            // Returns zero and leaves handled unchanged for both messages.
            return IntPtr.Zero;
        }

        private void OverlappedPreventTimerTick(object state)
        {
            try
            {

                // The System.Threading.Timer callback runs on a thread-pool thread, so the pane
                // width is read through InvokeFormAsync. The _disposed check covers a tick that
                // arrives after disposal.
                SolvaTra.Common.Context.SolvaTraContext.Context.InvokeFormAsync(() =>
                {
                    if (_ctp != null && !_disposed)
                    {
                        OutlookContext.Context.OutlookCache.FullSocialPaneWidth = _ctp.Width;
                    }
                });
            }
            catch (Exception ex)
            {
                Logger.Error("Failed to InvokeFormAsync", ex);
            }

        }
        protected override void CheckShouldBeVisible(IntPtr explorerId, OutlookFolderIdentity folder, bool webViewOn)
        {
            if (explorerId == WindowHandle && _control != null)
            {
                // Shown only when web view is off and the folder isn't ignored. The control's
                // ValidateRegionVisibility can still turn it off.
                _shouldBeShown = (!webViewOn) && (!_ignoredFolders.Contains(folder));
                var visible = _shouldBeShown && _control.ValidateRegionVisibility(folder);
                if (_control.Visible != visible)
                {
                    Logger.DebugFormat("Region should be shown changed... [New: {0}] [{1}]", visible, _template.ControlType.Name);
                    if (visible)
                    {
                        _control.Visible = true;
                    }
                    else
                    {
                        _control.Visible = false;
                    }
                }
            }
        }

        void _splitter_MouseDown(object sender, MouseEventArgs e)
        {
            var parentRect = Win32Helper.GetWindowRect(WindowHandle);
            var ownRect = Win32Helper.GetWindowRect(_control.Handle);

            // Example: parent left 0, control right 1400, minimum width 170 gives maxLeft 1230.
            // minLeft is 30, or 900 if the maximum width is 500, since Math.Max(30, 1400 - 500) is
            // 900.
            var minLeft = parentRect.Left + 30;

            if (_control.MaximumSize.Width > 0)
            {
                minLeft = Math.Max(minLeft, ownRect.Right - _control.MaximumSize.Width);
            }

            var maxLeft = ownRect.Right - _control.MinimumSize.Width;


            // SplitterRuller is given the drag bounds and the control's top and height, and
            // reports movement through AdjustSizeBy.
            new SplitterRuller(AdjustSizeBy, minLeft, maxLeft, ownRect.Top, ownRect.Bottom - ownRect.Top);
        }

        private void AdjustSizeBy(int change)
        {
            // A positive change makes the pane narrower and a negative one widens it. Resizing
            // then goes through WM_WINDOWPOSCHANGING to move the control.
            _ctp.Width = _ctp.Width - change;
        }

        /// <summary>
        /// Width reserved left of the control in the pane: the splitter's width when it exists,
        /// otherwise a scaled 4 pixels, so layout is the same with or without it.
        /// </summary>
        private int GetRegionExtraWidth()
        {
            if (_splitterControl == null)
            {
                return HiDpiUtils.ScaleValue(4);
            }
            else
            {
                return _splitterControl.Width;
            }
        }

        /// <summary>
        /// Splitter colour by Office theme. Silver depends on whether the version is before 2010,
        /// and any unlisted theme gets the default grey.
        /// </summary>
        private static Color GetSplitterBackgroundColor()
        {
            switch (SolvaTraContext.Context.ColorTheme)
            {
                case OfficeColorTheme.Blue:
                    return Color.FromArgb(197, 214, 233);
                case OfficeColorTheme.Black:
                case OfficeColorTheme.SilverGray:
                case OfficeColorTheme.Default:
                default:    
                    return Color.FromArgb(225, 229, 234);
                case OfficeColorTheme.Silver:
                    if (SolvaTraContext.IsBefore2010())
                    {
                        return Color.FromArgb(255, 240, 241, 242);
                    }
                    else
                    {
                        return Color.FromArgb(106, 106, 106);
                    }

                case OfficeColorTheme.White:
                    return Color.White;
            }
        }

        protected override void Disposing()
        {
            // All cleanup here, including disposing the overlap timer, happens only if a pane was
            // created.
            if (_ctp != null)
            {
                try
                {
                    if (_manager.CustomTaskPaneManager != null)
                    {
                        // Unsubscribes before closing, so the pane's last visibility change
                        // doesn't touch the control.
                        _ctp.VisibleStateChange -= _ctp_VisibleStateChange;
                        _manager.CustomTaskPaneManager.CloseCustomTaskPane(_ctp);
                    }
                }
                catch (Exception ex)
                {
                    Logger.Error("Exception in dispose of CTP", ex);
                }

                if (_initRegionTimer != null)
                {
                    _initRegionTimer.SafeDispose(true);
                    _initRegionTimer = null;
                }

                if (_splitterControl != null)
                {
                    _splitterControl.MouseDown -= _splitter_MouseDown;
                    _splitterControl.SafeDispose(false);
                    _splitterControl = null;
                }

                _overlappedPreventTimer.SafeDispose(true);
            }

            base.Disposing();
        }
    }
}
