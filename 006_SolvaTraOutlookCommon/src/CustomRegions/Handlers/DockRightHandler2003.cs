/*
 * Adds a custom region as a column on the right edge of an explorer's dock window, with a thin
 * drag separator to its left. Injection creates the region control and reparents it and the
 * separator onto the dock window's parent. It also makes the dock window the subclassed handle.
 * Each WM_WINDOWPOSCHANGING for the dock window narrows it by the region's and separator's widths,
 * and both controls are laid into the freed strip. Dragging the separator changes the region's
 * width, and the region's visibility follows the current folder and web view state.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Office.Common;
using SolvaTra.Common.Context;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Win32;
using SolvaTra.Common.Win32.Enums;
using SolvaTra.Outlook.Common.CustomRegions.Entities;
using SolvaTra.Outlook.Common.Entities;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Interop;
using CommonUI;
using CommonUI.Misc;

// ReSharper disable once CheckNamespace
namespace SolvaTra.Outlook.Common.CustomRegions.Handlers
{
    internal sealed class DockRightHandler2003 : ExplorerCustomRegionHandlerBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Splitter strip created during injection; it stays null until then, which is why the
        /// visibility handler checks it first.
        /// </summary>
        private Control _separatorControl;

        protected override ILog Log
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return Logger; }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public DockRightHandler2003(CustomRegionsManager manager, 
                           ExplorerCustomRegionTemplateItem template, 
                           IExplorer explorer,
                           IntPtr explorerHandle) 
            : base(manager, template, explorer, explorerHandle)
        {
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override bool InjectCustomRegionInner()
        {
            CreateRegionControlInstance();
            // If the dock window or its parent can't be found, injection returns false and the
            // created control stays unattached.
            var dockRight = CustomRegionLocationHelper.GetDockRightHandle(_windowHandle);
            if (dockRight != IntPtr.Zero)
            {
                _parentHandle = User32.GetParent(dockRight);
                if (_parentHandle != IntPtr.Zero)
                {
                    Logger.DebugFormat("Inject custom region now... [0x{0}] [{1}]", dockRight.ToString("x"), _template.ControlType.Name);

                    CheckShouldBeVisible();
                    // Starting width in unscaled pixels; dragging the separator changes it later.
                    _control.Width = 300;

                    // The dock window becomes SubclassHandle; the forced resizes here, in the
                    // visibility handler and in Disposing all act on this handle.
                    SubclassHandle = dockRight;
                    User32.SetParent(_control.Handle, _parentHandle);
                    
                    _separatorControl = new Control();
                    // Scaled for the display DPI so the grab strip keeps a similar physical width,
                    // and the VSplit cursor shows that it can be dragged.
                    _separatorControl.Width = HiDpiUtils.ScaleValue(3);
                    _separatorControl.Cursor = Cursors.VSplit;
                    // Copies the visibility left by CheckShouldBeVisible before the region control
                    // itself is forced visible below.
                    _separatorControl.Visible = _control.Visible;
                    _separatorControl.MouseDown += OnSeparatorControlMouseDown;
                    User32.SetParent(_separatorControl.Handle, _parentHandle);
                    
                    _control.Visible = true;
                    
                    // Makes the dock window run through a resize so the region's space is claimed
                    // right after injection.
                    WindowsPositionHelper.ForceRegionResize(SubclassHandle);
                    return true;

                }
            }

            return false;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnCustomRegionVisibleChanged(object sender, EventArgs e)
        {
            // Keeps the splitter in step with the region so it doesn't remain on screen alone,
            // then resizes the dock window so the width handling gives back or reclaims the space.
            if (_separatorControl != null)
            {
                _separatorControl.Visible = _control.Visible;
            }
            WindowsPositionHelper.ForceRegionResize(SubclassHandle);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override IntPtr OnSubclassCallWndProc(IntPtr hwnd, int uMsg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (uMsg)
            {
                case WindowMessages.WM_WINDOWPOSCHANGING:
                    var windowPos = Win32Helper.ReadWindowPosFromPtr(lParam);

                    // When the region is hidden or the dock window has no width, the proposed
                    // position passes through untouched and the dock keeps its full width.
                    if (windowPos.cx > 0 && _control.Visible)
                    {
                        _control.Left = windowPos.x + windowPos.cx - _control.Width;
                        _control.Top = windowPos.y;
                        _control.Height = windowPos.cy;
                        _separatorControl.Left = windowPos.x + windowPos.cx - _control.Width - _separatorControl.Width;
                        _separatorControl.Top = windowPos.y;
                        _separatorControl.Height = windowPos.cy;
                        // Example: x 0, cx 1000, region 300 wide, separator 3: the region goes to
                        // 700, the separator to 697, and the dock width becomes 1000 - 300 - 3 - 1
                        // = 696. Writing the structure back into lParam makes the window manager
                        // apply the narrower size.
                        windowPos.cx = windowPos.cx - _control.Width - _separatorControl.Width - 1;
                        Win32Helper.WriteWindowsPosToPtr(windowPos, lParam);
                    }
                    break;
                case WindowMessages.WM_WINDOWPOSCHANGED:
                    _control.Refresh();
                    break;
            }

            return IntPtr.Zero;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void CheckShouldBeVisible(IntPtr explorerId, OutlookFolderIdentity folder, bool webViewOn)
        {
            // Acts only for this handler's own explorer and only once the control exists. The
            // region should be shown when web view is off and the folder isn't in the ignore list.
            if (explorerId == WindowHandle && (_control != null))
            {
                var oldShouldBeShown = _shouldBeShown;
                _shouldBeShown = !webViewOn && !_ignoredFolders.Contains(folder);
                
                if (oldShouldBeShown != _shouldBeShown)
                {
                    Logger.DebugFormat("Region should be shown changed... [New: {0}] [{1}]", _shouldBeShown, _template.ControlType.Name);
                    if (_shouldBeShown)
                    {
                        // Showing is queued through InvokeFormAsync with a 100 argument, while
                        // hiding happens at once.
                        SolvaTraContext.Context.InvokeFormAsync(() =>
                        {
                            _control.Visible = _shouldBeShown;
                        }, 100);
                    }
                    else
                    {
                        _control.Visible = _shouldBeShown;
                    }
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnSeparatorControlMouseDown(object sender, MouseEventArgs e)
        {
            var currentWindowRect = Win32Helper.GetWindowRect(WindowHandle);
            var controlRect = Win32Helper.GetWindowRect(_control.Handle);

            // maxLeft is the leftmost allowed split: 30 pixels inside the explorer's left edge, or
            // farther right when a maximum width is set. Example: explorer left 0, region right
            // 1000, maximum 500, minimum 100: maxLeft = max(30, 500) = 500 and minLeft = 1000 -
            // 100 = 900, so the split moves between 500 and 900.
            var maxLeft = currentWindowRect.Left + 30;
            if (_control.MaximumSize.Width > 0)
            {
                maxLeft = Math.Max(maxLeft, controlRect.Right - _control.MaximumSize.Width);
            }
            var minLeft = controlRect.Right - _control.MinimumSize.Width;

            // Each offset reported by SplitterRuller narrows the region by that amount, and a
            // negative offset widens it; the layout is then updated through
            // UpdateCustomRegionRectangle.
            new SplitterRuller((offset) =>
            {
                _control.Width -= offset;
                UpdateCustomRegionRectangle();
            },
            maxLeft,
            minLeft,
            controlRect.Top,
            controlRect.Bottom - controlRect.Top);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void Disposing()
        {
            //Restore space for outlook!
            WindowsPositionHelper.ForceRegionResize(SubclassHandle);
            base.Disposing();
        }
    }
}
