/*
 * Lays a custom region over Outlook's table-view window in an explorer. Injection uses the base
 * class's simple path with the table-view locator. The subclass procedure keeps the control
 * matched to that window's position and hides the control when the window's width is zero. Before
 * 2010 the native table view is hidden while the control is visible and shown again on disposal.
 * When the subclassed window is destroyed, the locator is put in
 * _refreshSubclassHandleGetSubclassHandle, and OnRefreshSubclassHandleDone realigns the control
 * afterwards.
 */
using System;
using System.Reflection;
using SolvaTra.Common.Context;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Win32;
using SolvaTra.Outlook.Common.CustomRegions.Entities;
using SolvaTra.Outlook.Common.Entities;
using SolvaTra.Outlook.Common.Interop;
using Office.Common;

namespace SolvaTra.Outlook.Common.CustomRegions.Handlers
{
    internal sealed class TableViewHandler : ExplorerCustomRegionHandlerBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected override ILog Log
        {
            get { return Logger; }
        }

        public TableViewHandler(CustomRegionsManager manager, ExplorerCustomRegionTemplateItem template, IExplorer explorer, IntPtr explorerHandle)
            : base(manager, template, explorer, explorerHandle)
        {
        }

        public override bool RequiresGdiHandling
        {
            get
            {
                // True while the control is visible, and on 2013 and above whatever the
                // visibility.
                return (_control != null && _control.Visible || SolvaTraContext.Is2013OrAbove());
            }
        }

        /// <summary>
        /// Inject the custom region window and subclass it
        /// </summary>
        protected override bool InjectCustomRegionInner()
        {
            return InjectCustomRegionSimple(CustomRegionLocationHelper.GetTableViewHandle);
        }

        protected override void OnCustomRegionVisibleChanged(object sender, EventArgs e)
        {
            if (SolvaTraContext.IsBefore2010()) //以下2010以后遇到了各种奇怪的问题，导致点击切换文件夹以及强制刷新都无法恢复显示，暂时去除
            {
                // Before 2010 a visible control hides the native window and a hidden control shows
                // it again, and the control is then realigned to it.
                User32.ShowWindow(SubclassHandle, _control.Visible ? ShowWindowCommand.SW_HIDE : ShowWindowCommand.SW_SHOW);
                if (_control.Visible)
                {
                    Office.Common.WindowsPositionHelper.UpdateControlPosition(_control, SubclassHandle);
                }
            }
        }

        protected override IntPtr OnSubclassCallWndProc(IntPtr hwnd, int uMsg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (SolvaTraContext.IsBefore2010())
            {
                // Before 2010 the native window is hidden again on every subclassed message, for
                // as long as the control is visible.
                if (_control.Visible && User32.IsWindowVisible(SubclassHandle))
                {
                    User32.ShowWindow(SubclassHandle, ShowWindowCommand.SW_HIDE); //以下2010以后遇到了各种奇怪的问题，尚未找到原因，导致点击切换文件夹以及强制刷新都无法恢复显示，暂时去除
                }
            }
            switch (uMsg)
            {
                case 0x02: //WM_DESTROY
                    _refreshSubclassHandleGetSubclassHandle = CustomRegionLocationHelper.GetTableViewHandle;
                    break;
                case 0x47: //WM_WINDOWPOSCHANGED
                    var pos = Win32Helper.ReadWindowPosFromPtr(lParam);
                    // A position with cx of 0 hides the control instead of aligning it.
                    if (pos.cx != 0)
                    {
                        Office.Common.WindowsPositionHelper.UpdateControlPosition(_control, pos);
                    }
                    else
                    {
                        _control.Visible = false;
                    }
                    break;
            }

            return IntPtr.Zero;
        }

        protected override void OnRefreshSubclassHandleDone()
        {
            Office.Common.WindowsPositionHelper.UpdateControlPosition(_control, SubclassHandle);
        }

        protected override void Disposing()
        {
            // Shows the native table view again before the base class disposes the region.
            User32.ShowWindow(SubclassHandle, ShowWindowCommand.SW_SHOW);
            base.Disposing();
        }
    }
}
