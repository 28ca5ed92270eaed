/*
 * Places the region control as a strip above Outlook's table view. The subclass intercepts
 * WM_WINDOWPOSCHANGING, puts the control at the top of the proposed rectangle and pushes the table
 * view down by the control's height. On 2013 or above, a small borderless white form parented to
 * the desktop is shown during a folder switch, with the table view painted white, and FolderSwitch
 * hides the form again. When the table view window is destroyed, a lookup is queued so the base
 * re-finds and re-subclasses the new window on the next switch.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Office.Common;
using SolvaTra.Common;
using SolvaTra.Common.Context;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Win32;
using SolvaTra.Outlook.Common.CustomRegions.Entities;
using SolvaTra.Outlook.Common.Entities;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Outlook.Common.CustomRegions.Handlers
{
    internal sealed class TableViewTopHandler : ExplorerCustomRegionHandlerBase
    {
        private const int WM_DESTROY = 0x0002;

        private static readonly ILog Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        protected override ILog Log { get { return Logger; } }

        /// <summary>
        /// Created only after a successful injection on 2013 or above, so the other versions keep
        /// it null and the switch handlers check for that.
        /// </summary>
        private Form _wallpaperForm;

        #region Constructors

        public TableViewTopHandler(CustomRegionsManager manager, ExplorerCustomRegionTemplateItem template, IExplorer explorer, IntPtr explorerHandle)
            : base(manager, template, explorer, explorerHandle)
        { }
        
        #endregion

        public override bool RequiresGdiHandling
        {
            get 
            { 
                return _control != null && _control.Visible; 
            }
        }

        /// <summary>
        /// On 2013 or above, the table view is moved back up over the strip; otherwise only a
        /// resize is forced. The form is disposed before base cleanup releases the subclass.
        /// </summary>
        protected override void Disposing()
        {
            if (SolvaTraContext.Is2013OrAbove())
            {
                Office_ResetWhiteSpace();
            }
            else
            {
                WindowsPositionHelper.ForceRegionResize(SubclassHandle);
            }

            _wallpaperForm.SafeDispose();

            base.Disposing();
        }

        #region Methods

        #region Public

        protected override bool InjectCustomRegionInner()
        {
            var result = InjectCustomRegionSimple(CustomRegionLocationHelper.GetTableViewHandle);

            if (result && SolvaTraContext.Is2013OrAbove())
            {
                _wallpaperForm = new Form();
                _wallpaperForm.BackColor = Color.White;
                _wallpaperForm.ShowInTaskbar = false;
                _wallpaperForm.FormBorderStyle = FormBorderStyle.None;
                _wallpaperForm.Visible = false;
                _wallpaperForm.ShowIcon = false;

                User32.SetParent(_wallpaperForm.Handle, User32.GetDesktopWindow());
                // The form starts hidden at 20 by 2 pixels and is only positioned and shown in
                // BeforeFolderSwitch.
                _wallpaperForm.Size = new Size(20, 2);
            }

            return result;
        }

        protected override void OnCustomRegionVisibleChanged(object sender, EventArgs e)
        {
            WindowsPositionHelper.ForceRegionResize(SubclassHandle);
        }

        internal override void BeforeFolderSwitch(IntPtr explorerId, OutlookFolderIdentity folderIdentity, bool webViewOn)
        {
            // Visibility is captured before the base may hide the control, so the wallpaper
            // appears only if the control was visible both before and after.
            var controlVisible = _control.Visible;

            base.BeforeFolderSwitch(explorerId, folderIdentity, webViewOn);

            controlVisible = controlVisible && _control.Visible;
            if (_wallpaperForm != null &&
                SubclassHandle != IntPtr.Zero &&
                _parentHandle != IntPtr.Zero &&
                controlVisible
                )
            {
                var explorerWindowRec = Win32Helper.GetWindowsPos(WindowHandle);
                var subclassWindowRect = Win32Helper.GetWindowsPos(SubclassHandle);

                // Sums the explorer and table view origins, minus the control height. For example,
                // explorer (100,50), table view (0,120) and height 30 give (100,140).
                _wallpaperForm.Location = new Point(
                    explorerWindowRec.x + subclassWindowRect.x,
                    explorerWindowRec.y + subclassWindowRect.y - _control.Height
                    );
                _wallpaperForm.Visible = true;
                User32.BringWindowToTop(_wallpaperForm.Handle);

                using (var g = Graphics.FromHwnd(SubclassHandle))
                {
                    g.FillRectangle(Brushes.White, 0, 0, subclassWindowRect.cx, subclassWindowRect.cy);
                }

                // The scrollbar child found by path is painted white too, with a fixed 2000 by
                // 2000 fill.
                using (var g = Graphics.FromHwnd(Win32Helper.FindChildWindowByPath(SubclassHandle, "NUIScrollbar\\NetUIHWND")))
                {
                    g.FillRectangle(Brushes.White, 0, 0, 2000, 2000);
                }
            }
        }

        internal override void FolderSwitch(IntPtr explorerId, OutlookFolderIdentity folderIdentity, bool webViewOn)
        {
            if (_wallpaperForm != null)
            {
                _wallpaperForm.Visible = false;
            }

            base.FolderSwitch(explorerId, folderIdentity, webViewOn);
        }

        protected override IntPtr OnSubclassCallWndProc(IntPtr hwnd, int uMsg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (uMsg)
            {
                // For example, proposed y 0 and cy 500 with a control height of 30 put the control
                // at y 0 with the view's width. The table view then gets y 30 and cy 470. This is
                // skipped for zero width or a hidden control.
                case User32.WM_WINDOWPOSCHANGING:
                    var wp = Win32Helper.ReadWindowPosFromPtr(lParam);
                    if (wp.cx != 0 && _control.Visible)
                    {
                        _control.Left = wp.x;
                        _control.Top = wp.y;
                        _control.Width = wp.cx;
                        wp.y += _control.Height;
                        wp.cy -= _control.Height;
                        Win32Helper.WriteWindowsPosToPtr(wp, lParam);
                    }
                    break;

                case User32.WM_WINDOWPOSCHANGED:
                    if (SolvaTraContext.Is2013OrAbove())
                    {
                        _control.Refresh();
                    }

                    break;

                // The table view window is gone. Queuing the lookup makes the base's
                // Office_RefreshSubclassHandle re-find it on the next FolderSwitch or ViewSwitch.
                case WM_DESTROY:
                    _refreshSubclassHandleGetSubclassHandle = CustomRegionLocationHelper.GetTableViewHandle;
                    break;
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Forces a resize so the new window receives the offset, then repaints it.
        /// </summary>
        protected override void OnRefreshSubclassHandleDone()
        {
            WindowsPositionHelper.ForceRegionResize(SubclassHandle);
            Win32Helper.Invalidate(SubclassHandle, false);
        }

        #region Privates

        /// <summary>
        /// Reverses the offset. For example, a table view at y 30 under a parent of height 600,
        /// with a control height of 30, moves to y 0 with height 600 - 30 + 30 = 600.
        /// </summary>
        private void Office_ResetWhiteSpace()
        {
            if (SubclassHandle != IntPtr.Zero && _parentHandle != IntPtr.Zero)
            {
                var wpSubclass = Win32Helper.GetWindowsPos(SubclassHandle);
                var wpParent = Win32Helper.GetWindowsPos(_parentHandle);

                User32.MoveWindow(SubclassHandle,
                    wpSubclass.x,
                    wpSubclass.y - _control.Height,
                    wpSubclass.cx,
                    wpParent.cy - wpSubclass.y + _control.Height,
                    true
                    );

                Win32Helper.Invalidate(SubclassHandle, false);
            }
        }

        #endregion

        #endregion

        #endregion
    }
}
