/*
 * Replaces Outlook's search pane with the region control. Injection finds the search pane,
 * subclasses it, sizes the control to the pane and reparents the control into the pane's parent.
 * The native pane is hidden whenever the control is visible. WM_WINDOWPOSCHANGED messages keep the
 * control on the pane's rectangle. Disposing shows the pane again.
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

namespace SolvaTra.Outlook.Common.CustomRegions.Handlers
{
    internal sealed class SearchBarHandler : ExplorerCustomRegionHandlerBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        protected override ILog Log { get { return Logger; } }

        #region Constructors

        public SearchBarHandler(CustomRegionsManager manager, ExplorerCustomRegionTemplateItem template, IExplorer explorer, IntPtr explorerHandle)
            : base(manager, template, explorer, explorerHandle)
        { }
        
        #endregion

        #region Methods

        /// <summary>
        /// Mirrors InjectCustomRegionSimple, but sizes the control from the pane's current
        /// rectangle instead of forcing a resize. The location arrives with the next
        /// WM_WINDOWPOSCHANGED.
        /// </summary>
        protected override bool InjectCustomRegionInner()
        {
            CreateRegionControlInstance();

            var subclassHandle = CustomRegionLocationHelper.GetSearchPaneHandle(_windowHandle);
            if (subclassHandle != IntPtr.Zero)
            {
                _parentHandle = User32.GetParent(subclassHandle);
                if (_parentHandle != IntPtr.Zero)
                {
                    Log.DebugFormat("Inject custom region now... [{0}] [0x{1}] [{2}]", _template.ControlType.Name, subclassHandle.ToString("x"), _template.ControlType.Name);

                    CheckShouldBeVisible();

                    SubclassHandle = subclassHandle;

                    var wp = Win32Helper.GetWindowsPos(subclassHandle);
                    _control.Size = new Size(wp.cx, wp.cy);
                    User32.SetParent(_control.Handle, _parentHandle);
                    _control.Visible = true;

                    return true;
                }
            }

            return false;
        }

        protected override void OnCustomRegionVisibleChanged(object sender, EventArgs e)
        {
            // The pane and the control are shown alternately, never together.
            User32.ShowWindow(SubclassHandle, _control.Visible ? ShowWindowCommand.SW_HIDE : ShowWindowCommand.SW_SHOW);
        }

        protected override IntPtr OnSubclassCallWndProc(IntPtr hwnd, int uMsg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            return HandlePositionChangeToReizeToExactSize(hwnd, uMsg, wParam, lParam, ref handled);
        }

        protected override void Disposing()
        {
            // Restores the native pane before the base releases the subclass.
            User32.ShowWindow(SubclassHandle, ShowWindowCommand.SW_SHOW);

            base.Disposing();
        }

        #endregion
    }
}
