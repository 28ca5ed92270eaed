/*
 * Lays the region control over Outlook's reading pane, found through the shared
 * InjectCustomRegionSimple path. While the control is visible, the native pane is hidden unless
 * OfficeVersion is 14, and subclass messages keep the control on the pane's rectangle. On 2013 or
 * above, the pane is also shortened by one pixel and that row is painted white. Disposing shows
 * the pane again before base cleanup.
 */
using System;
using System.Drawing;
using System.Reflection;
using SolvaTra.Common;
using SolvaTra.Common.Context;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Win32;
using SolvaTra.Outlook.Common.CustomRegions.Entities;
using SolvaTra.Outlook.Common.Interop;
using Office.Common;

namespace SolvaTra.Outlook.Common.CustomRegions.Handlers
{
    internal sealed class ReadingPaneHandler : ExplorerCustomRegionHandlerBase
    {
        private const int WM_SHOWWINDOW = 0x0018;

        private static readonly ILog Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        protected override ILog Log { get { return Logger; } }

        #region Constructors

        public ReadingPaneHandler(CustomRegionsManager manager, ExplorerCustomRegionTemplateItem template, IExplorer explorer, IntPtr explorerHandle)
            : base(manager, template, explorer, explorerHandle)
        { }

        #endregion

        /// <summary>
        /// GDI handling is reported only while the control exists and is visible.
        /// </summary>
        public override bool RequiresGdiHandling
        {
            get 
            {
                return _control != null && _control.Visible;
            }
        }

        #region Methods

        #region Public

        /// <summary>
        /// Reads the pane's current rectangle directly instead of forcing a resize, and copies it
        /// onto the control.
        /// </summary>
        public override void UpdateCustomRegionRectangle()
        {
            var wp = Win32Helper.GetWindowsPos(SubclassHandle);
            _control.Location = new Point(wp.x, wp.y);
            _control.Size = new Size(wp.cx, wp.cy);
        }

        #endregion

        protected override bool InjectCustomRegionInner()
        {
            return InjectCustomRegionSimple(CustomRegionLocationHelper.GetReadingPaneHandle);
        }

        /// <summary>
        /// On 2013 or above, the pane is switched opposite to the control's coming visibility
        /// before the change happens.
        /// </summary>
        internal override void OnBeforeCustomRegionVisibleChange(bool visible)
        {
            if (SolvaTraContext.Is2013OrAbove())
            {
                User32.ShowWindow(SubclassHandle, visible ? ShowWindowCommand.SW_HIDE : ShowWindowCommand.SW_SHOW);
            }
        }

        /// <summary>
        /// After the change, the pane is hidden or shown opposite to the control, except when
        /// OfficeVersion is 14. On 2013 or above, a newly visible control triggers a resize, and
        /// the pane is invalidated in every case.
        /// </summary>
        protected override void OnCustomRegionVisibleChanged(object sender, EventArgs e)
        {
            if (SolvaTraContext.Context.OfficeVersion != 14)
            {
                User32.ShowWindow(SubclassHandle, _control.Visible ? ShowWindowCommand.SW_HIDE : ShowWindowCommand.SW_SHOW);
            }

            if (_control.Visible && SolvaTraContext.Is2013OrAbove())
            {
                WindowsPositionHelper.ForceRegionResize(SubclassHandle);
            }

            Win32Helper.Invalidate(SubclassHandle, true);
        }

        protected override IntPtr OnSubclassCallWndProc(IntPtr hwnd, int uMsg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Checked on every message: if the pane has become visible again while the control
            // shows, it is hidden once more.
            if (SolvaTraContext.Context.OfficeVersion != 14 &&
                _control.Visible &&
                User32.IsWindowVisible(SubclassHandle)
                )
            {
                User32.ShowWindow(SubclassHandle, ShowWindowCommand.SW_HIDE);
            }

            switch (uMsg)
            {
                // On 2013 or above, with a nonzero width and a visible control, the proposed
                // height loses one pixel, for example cy 400 becomes 399.
                case User32.WM_WINDOWPOSCHANGING:
                    if (SolvaTraContext.Is2013OrAbove())
                    {
                        var wp = Win32Helper.ReadWindowPosFromPtr(lParam);
                        if (wp.cx != 0 && _control.Visible)
                        {
                            wp.cy -= 1;
                            Win32Helper.WriteWindowsPosToPtr(wp, lParam);
                        }
                    }
                    break;

                case User32.WM_WINDOWPOSCHANGED:
                    var wp2 = Win32Helper.ReadWindowPosFromPtr(lParam);

                    _control.Location = new Point(wp2.x, wp2.y);
                    _control.Size = new Size(wp2.cx, wp2.cy);

                    break;

                // On 2013 or above, paints white the one-pixel row on the parent just below the
                // control, which is the row freed by the height reduction.
                case WM_SHOWWINDOW:

                    if (SolvaTraContext.Is2013OrAbove())
                    {
                        using (var g = Graphics.FromHwnd(_parentHandle))
                        {
                            g.FillRectangle(Brushes.White, _control.Left, _control.Bottom, _control.Width, 1);
                        }
                    }

                    break;
            }

            return IntPtr.Zero;
        }

        protected override void Disposing()
        {
            User32.ShowWindow(SubclassHandle, ShowWindowCommand.SW_SHOW);

            base.Disposing();
        }

        #endregion
    }
}
