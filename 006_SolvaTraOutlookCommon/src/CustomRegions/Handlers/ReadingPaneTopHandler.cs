/*
 * Shows a custom region as a band above an explorer's reading pane and shifts the pane down by the
 * band's height. The reading pane window is subclassed; in WM_WINDOWPOSCHANGING the control takes
 * the pane's proposed position. While the band is visible, the pane is moved below it, first
 * reaching up over a child window titled AdxTaskPane when one exists. Visibility depends on web
 * view, ignored folders, the control's own folder check and whether the preview pane is shown, and
 * it is rechecked on each reading pane toggle. When the band is hidden or disposed, the pane is
 * stretched back up.
 */
using System;
using System.Linq;
using Office.Common;
using SolvaTra.Common.Context;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Win32;
using SolvaTra.Common.Win32.Enums;
using SolvaTra.Outlook.Common.CustomRegions.Entities;
using SolvaTra.Outlook.Common.Entities;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Interop;

// ReSharper disable once CheckNamespace
namespace SolvaTra.Outlook.Common.CustomRegions.Handlers
{
    internal sealed class ReadingPaneTopHandler : ExplorerCustomRegionHandlerBase
    {
        private static readonly ILog Logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        protected override ILog Log
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            get { return Logger; }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public ReadingPaneTopHandler(CustomRegionsManager manager,
                                     ExplorerCustomRegionTemplateItem template, 
                                     IExplorer explorer,
                                     IntPtr explorerHandle) 
            : base(manager, template, explorer, explorerHandle)
        {
            // Subscribed for the handler's lifetime and removed in Disposing; until then each
            // reading pane toggle reaches OnReadingPaneVisibleChanged.
            SolvaTraContext.Context.GetEventHolder<ExplorerReadingPaneVisibleChangedEventArgs>().Event += OnReadingPaneVisibleChanged;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override bool InjectCustomRegionInner()
        {
            // Injection is delegated to the base helper, with GetReadingPaneHandle as the locator
            // of the window to attach to.
            return InjectCustomRegionSimple(CustomRegionLocationHelper.GetReadingPaneHandle);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void OnCustomRegionVisibleChanged(object sender, EventArgs e)
        {
            // Showing asks WindowsPositionHelper to re-lay out the pane together with its parent,
            // and hiding moves the pane up directly through ForceSubclassResize.
            if (_control.Visible)
            {
                WindowsPositionHelper.ForceRegionResizeSpecial(SubclassHandle, _parentHandle);
            }
            else
            {
                ForceSubclassResize();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private bool CheckYpos(WindowPos win_pos)
        {
            // Accepts only positions whose top lies within the band's height from the parent's
            // top; lower positions are left to the window manager.
            return win_pos.y <= _control.Height;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private int GetStackHeight()
        {
            // Returns -1 when there is no parent, no child titled AdxTaskPane, or GetClientRect
            // fails on it. Otherwise it returns the client height of the first such child. Callers
            // use only positive results.
            var defaultVal = -1;
            if (_parentHandle != IntPtr.Zero)
            {
                var children = Win32Helper.GetChildWindows(_parentHandle);
                if (children.Any())
                {
                    foreach (var child in children)
                    {
                        var title = User32.GetWindowText(child);
                        if (title == "AdxTaskPane")
                        {
                            Rect rect;
                            if (!User32.GetClientRect(child, out rect))
                            {
                                break;
                            }
                            
                            defaultVal = rect.Bottom - rect.Top;
                            break;
                        }
                    }
                }
                
            }

            return defaultVal;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override IntPtr OnSubclassCallWndProc(IntPtr hwnd, int uMsg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (uMsg)
            {
                case WindowMessages.WM_WINDOWPOSCHANGING:
                    var windowpos = Win32Helper.ReadWindowPosFromPtr(lParam);

                    if (windowpos.cx != 0)
                    {
                        // The first test skips a position already one band height below the
                        // control, so the pane is never shifted twice. Example: band 30 high; a
                        // request at y 0 puts the band at 0 and the pane at y 30 with cy reduced
                        // by 30. A later request at y 30 gives 30 - 30 = 0, equal to Top, so it
                        // passes through.
                        if (windowpos.y - _control.Height != _control.Top && CheckYpos(windowpos))
                        {
                            _control.Left = windowpos.x;
                            _control.Top = windowpos.y;
                            _control.Width = windowpos.cx;
                            if (_control.Visible)
                            {
                                // With an AdxTaskPane child of height h, the band and the pane
                                // both move up by h (never above 0) and the pane grows by h. The
                                // band then covers that space, and the pane is pushed down by the
                                // band's height.
                                var height = GetStackHeight();
                                if (height > 0)
                                {
                                    _control.Top = Math.Max(_control.Top - height, 0);
                                    windowpos.y = Math.Max(windowpos.y - height, 0);
                                    windowpos.cy += height;
                                }

                                windowpos.y += _control.Height;
                                windowpos.cy -= _control.Height;
                                Win32Helper.WriteWindowsPosToPtr(windowpos, lParam);
                            }
                            else
                            {
                                // When the band is hidden, a pane that is still pushed down is
                                // returned to the top and given back the band's height.
                                if (windowpos.y > 0)
                                {
                                    windowpos.y = 0;
                                    windowpos.cy += _control.Height;
                                    Win32Helper.WriteWindowsPosToPtr(windowpos, lParam);
                                }
                            }
                        }
                    }
                    else
                    {
                        // A zero-width pane hides the band as well.
                        _control.Visible = false;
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
            if (explorerId == WindowHandle && (_control != null))
            {
                bool? readingPaneIsVisible = null;

                var oldShouldBeShown = _shouldBeShown;
                _shouldBeShown = !webViewOn && !_ignoredFolders.Contains(folder);
                // The control's ValidateRegionVisibility and the preview pane state are consulted
                // only when the basic checks pass; in that case _shouldBeShown takes the pane's
                // visibility.
                var shouldBeReVisible = _shouldBeShown && _control.ValidateRegionVisibility(folder);
                if (shouldBeReVisible)
                {
                    readingPaneIsVisible = _outlookWindow.IsPaneVisible(OlPane.olPreview);
                    _shouldBeShown = shouldBeReVisible = readingPaneIsVisible.Value;
                }
                
                // The control's visibility is changed only when the combined result differs from
                // the previous _shouldBeShown.
                if (oldShouldBeShown != shouldBeReVisible)
                {
                    Logger.DebugFormat("On explorer folder change, region should be shown changed... [New: {0}] [{1}]", shouldBeReVisible, _template.ControlType.Name);
                    _control.Visible = shouldBeReVisible;
                }

                // When Is2003 holds, the pane is also resized directly: it is re-laid out when the
                // preview pane is visible and shrunk to zero size when it is not. The pane state
                // from above is reused, so it is queried at most once.
                if (SolvaTraContext.Is2003())
                {
                    if (!readingPaneIsVisible.HasValue)
                    {
                        readingPaneIsVisible = _outlookWindow.IsPaneVisible(OlPane.olPreview);
                    }
                    if (readingPaneIsVisible.Value)
                    {
                        WindowsPositionHelper.ForceRegionResize(SubclassHandle);
                    }
                    else
                    {
                        User32.MoveWindow(SubclassHandle, 0, 0, 0, 0, true);
                    }
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void OnReadingPaneVisibleChanged(object sender, ExplorerReadingPaneVisibleChangedEventArgs e)
        {
            // The current folder and web view state come from this window's explorer context.
            // CheckShouldBeVisible ignores events whose sender is another explorer.
            var context = OutlookContext.Context.GetExplorerContext(WindowHandle);
            CheckShouldBeVisible(e.SenderExplorerId, context.CurrentFolderIdentity, context.WebViewOn);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void Disposing()
        {
            SolvaTraContext.Context.GetEventHolder<ExplorerReadingPaneVisibleChangedEventArgs>().Event -= OnReadingPaneVisibleChanged;

            // Space is given back only when the band was visible and a pane was subclassed, and
            // this happens before the base teardown.
            if (_control.Visible && SubclassHandle != IntPtr.Zero)
            {
                ForceSubclassResize();
            }

            base.Disposing();
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void ForceSubclassResize()
        {
            if (SubclassHandle != IntPtr.Zero && _parentHandle != IntPtr.Zero)
            {
                var subclassRect = Win32Helper.GetWindowsPos(SubclassHandle);
                var parentRect = Win32Helper.GetWindowsPos(_parentHandle);

                // Moves the pane up by the band's height and stretches it to the parent's bottom.
                // Example: pane at y 30, band 30 high, parent cy 600 gives a new y of 0 and a
                // height of 600 - 30 + 30 = 600.
                User32.MoveWindow(SubclassHandle, subclassRect.x, subclassRect.y - _control.Height, subclassRect.cx, parentRect.cy - subclassRect.y + _control.Height, true);
                Win32Helper.Invalidate(SubclassHandle, false);
            }
        }

    }
}
