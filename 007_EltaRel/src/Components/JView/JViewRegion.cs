using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using SolvaTra.Common.Context;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Win32;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.CustomRegions;
using SolvaTra.Outlook.Common.Entities;
using EltaRel.UI.JView;

namespace EltaRel.Components.JView
{
    /// <summary>
    /// Explorer's custom region for jView
    /// [Please note]:
    ///     Implements Outlook custom region control base.
    /// </summary>
    [Guid("6BEB31AA-83F1-47EE-83B6-70C9E6F4185F")]
    public sealed class JViewRegion : ExplorerCustomRegionControlBase, IJViewRegion
    {
        #region private fields

        private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private readonly JViewHandler _jViewHandler;
        private JViewControl _jViewControl;
        
        // Indicates if the region should be visible,
        // Reason: When the region is created at the explorer startup, we still don't know if the region should be visible, so we create this flag.
        // The flag is used when the region's visibility is about to change.
        private bool _shouldBeVisible;

        // Reading pane key strokes subclass
        private readonly CustomSubclass _readingPaneKeyStrokesSubClass;

        #endregion

        /// <summary>
        /// Ctor
        /// </summary>
        public JViewRegion() : base("JViewRegion")
        {
            _jViewHandler = new JViewHandler(this);

            // Subclass reading pane keystrokes in previous outlook versions
            if (SolvaTraContext.IsBefore2010())
            {
                _readingPaneKeyStrokesSubClass = new CustomSubclass("JViewRegionKeyboard");
                _readingPaneKeyStrokesSubClass.OnCallWndProc += OnReadingPaneWndProc;
            }
        }

        /// <summary>
        /// <see cref="ExplorerCustomRegionControlBase.Log"/>
        /// </summary>
        protected override ILog Log { get { return _log; } }

        /// <summary>
        /// <see cref="ExplorerCustomRegionControlBase.Dispose"/>
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Runs whether or not disposing is true; the control may be null if the region was
            // never shown.
            _jViewHandler.SafeDispose();
            _jViewControl.SafeDispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// jView control
        /// </summary>
        public JViewControl JViewControl
        {
            [DebuggerStepThrough]
            get { return _jViewControl; }
        }

        /// <summary>
        /// Does custom explorer support social bar
        /// </summary>
        public bool SupportSocial
        {
            // Social support is off when the explorer has the social bar disabled.
            get { return OutlookContext.Context.GetExplorerContext(WindowHandle).SocialBarState != SocialBarState.Disabled; }
        }

        /// <see cref="IJViewRegion.ShowJViewRegion"/>
        public void ShowJViewRegion()
        {
            // Suspends layout
            if (_jViewControl == null)
            {
                _log.Info("Lazy init jView control...");
                SuspendLayout();
                _jViewControl = new JViewControl(_jViewHandler)
                {
                    Dock = DockStyle.Fill,
                    Padding = new Padding(SolvaTraContext.Is2013OrAbove() ? 1 : 6, 0, 0, 0)
                };

                // Hack: Prevents jView webbrowser to set focus (Only in outlook versions before 2010)
                if (SolvaTraContext.IsBefore2010())
                {
                    // On older Outlook, focus landing on the control is moved back to the reading
                    // pane.
                    _jViewControl.GotFocus += JViewControlOnGotFocus;
                }

                Controls.Add(_jViewControl);

                // Resumes layout
                ResumeLayout();
            }

            // Show the explorer jView region
            if (!Visible || !_shouldBeVisible)
            {
                _log.Debug("Show jView region...");
                _shouldBeVisible = true;
                Show();
            }
        }

        /// <see cref="IJViewRegion.HideJViewRegion"/>
        public void HideJViewRegion()
        {
            if (Visible || _shouldBeVisible)
            {
                _log.Debug("Hide jView region...");
                _shouldBeVisible = false;
                Hide();
            }
        }

        /// <see cref="ExplorerCustomRegionControlBase.OnBeforeCustomRegionVisibleChange"/>
        protected override bool OnBeforeCustomRegionVisibleChange(bool value)
        {
            // The requested value is ignored; visibility follows only the flag set by show and
            // hide.
            return _shouldBeVisible;
        }

        /// <summary>
        /// JViewControl event
        /// </summary>
        private void JViewControlOnGotFocus(object sender, EventArgs eventArgs)
        {
            if (SolvaTraContext.IsBefore2010())
            {
                // The reading pane is found by its window class path under the explorer; a zero
                // handle means it was not found.
                var readingPaneWindow = Win32Helper.FindChildWindowByPath(WindowHandle, "rctrl_renwnd32\\rctrl_renwnd32\\AfxWndW");
                if (readingPaneWindow != IntPtr.Zero)
                {
                    User32.SetFocus(readingPaneWindow);

                    // The subclass is attached once, on the first focus event that finds the
                    // reading pane.
                    if (_readingPaneKeyStrokesSubClass.Handle == IntPtr.Zero)
                    {
                        _log.DebugFormat(
                            "Set reading pane key strokes subclass... [Explorer: 0x{0}] [ReadingPane: 0x{1}]",
                            WindowHandle.ToString("x"), readingPaneWindow.ToString("x"));
                        _readingPaneKeyStrokesSubClass.Handle = readingPaneWindow;
                    }
                }
            }
        }

        /// <summary>
        /// Hook handle keystrokes to the jview in the reading pane, do this only in outlook versions before 2010,
        /// </summary>
        private IntPtr OnReadingPaneWndProc(IntPtr hwnd, int uMsg, IntPtr wParam, IntPtr lParam, IntPtr oldWindowProc, ref bool handled)
        {
            // Key downs are forwarded only while the region is visible; the message is not marked
            // as handled.
            if (Visible)
            {
                if (uMsg == (int)WM.KEYDOWN)
                {
                    var keyStroke = wParam.ToInt32();
                    _log.DebugFormat("Handle key down in jview... [{0}]", (VirtualKeys)keyStroke);

                    _jViewControl.HandleKeyDown((Keys)keyStroke);
                }
            }

            return IntPtr.Zero;
        }

        IntPtr IJViewRegion.WindowHandle
        {
            [DebuggerStepThrough]
            get { return WindowHandle; }
        }
    }
}
