// Stand-in for the user32 window calls, done over the Windows Forms window tree of this process
// (Control.FromHandle): the stand-in mail client's windows are Windows Forms controls, so the
// add-in can find, re-parent, move, show and subclass them by handle.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace SolvaTra.Common.Win32
{
    /// <summary>
    /// Every call reaches only Windows Forms controls of this process, looked up through
    /// WindowTree. The handle of any other window, including windows of other processes that user32
    /// would reach, counts as missing.
    /// </summary>
    public static class User32
    {
        public const int WM_SIZE = 0x0005;
        public const int WM_WINDOWPOSCHANGING = 0x0046;
        public const int WM_WINDOWPOSCHANGED = 0x0047;
        public const int WM_NCLBUTTONDOWN = 0x00A1;
        public const int HT_CAPTION = 0x2;

        public const uint SWP_NOMOVE = 0x0002;
        public const uint SWP_NOZORDER = 0x0004;
        public const uint SWP_NOACTIVATE = 0x0010;
        public const uint SWP_FRAMECHANGED = 0x0020;
        public const uint SWP_HIDEWINDOW = 0x0080;

        private static readonly IntPtr DpiAwarenessContextUnaware = new IntPtr(-1);
        private static readonly System.Collections.Generic.Dictionary<IntPtr, int> _exStyles = new System.Collections.Generic.Dictionary<IntPtr, int>();

        [ThreadStatic]
        private static IntPtr _threadDpiAwarenessContext;

        public const int GWL_EXSTYLE = -20;
        public const int WS_EX_TOOLWINDOW = 0x00000080;
        public const int WS_EX_APPWINDOW = 0x00040000;

        private const string UsLayoutPlain = "`1234567890-=[]\\;',./";
        private const string UsLayoutShifted = "~!@#$%^&*()_+{}|:\"<>?";
        private static readonly byte[] UsLayoutKeys = { 0xC0, 0x31, 0x32, 0x33, 0x34, 0x35, 0x36, 0x37, 0x38, 0x39, 0x30, 0xBD, 0xBB, 0xDB, 0xDD, 0xDC, 0xBA, 0xDE, 0xBC, 0xBE, 0xBF };

        public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        /// <summary>
        /// Window message numbers (WM_*) of keyboard input.
        /// </summary>
        public static class WmConstants
        {
            public const int SetHotkey = 0x0032;
            public const int GetHotkey = 0x0033;
            public const int VkeyToItem = 0x002E;
            public const int CharToItem = 0x002F;
            public const int Keydown = 0x0100;
            public const int Keyup = 0x0101;
            public const int Char = 0x0102;
            public const int KeyDead = 0x0103;
            public const int SystemKeydown = 0x0104;
            public const int SystemKeyup = 0x0105;
            public const int SystemChar = 0x0106;
            public const int SystemKeyDead = 0x0107;
            public const int UniChar = 0x0109;
            public const int ImeComposition = 0x010F;
            public const int ImeKeydown = 0x0290;
            public const int ImeKeyup = 0x0291;
            public const int Hotkey = 0x0312;
        }

        public static IntPtr GetDesktopWindow()
        {
            return WindowTree.DesktopHandle;
        }

        public static IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow)
        {
            bool afterFound = hwndChildAfter == IntPtr.Zero;
            foreach (Control child in WindowTree.GetChildren(hwndParent))
            {
                if (!afterFound)
                {
                    afterFound = child.Handle == hwndChildAfter;
                    continue;
                }
                if ((lpszClass == null || string.Equals(WindowTree.GetClassName(child), lpszClass, StringComparison.OrdinalIgnoreCase)) &&
                    (lpszWindow == null || string.Equals(child.Text, lpszWindow, StringComparison.OrdinalIgnoreCase)))
                {
                    return child.Handle;
                }
            }
            return IntPtr.Zero;
        }

        public static bool EnumChildWindows(IntPtr hWndParent, EnumWindowsProc lpEnumFunc, IntPtr lParam)
        {
            foreach (Control child in WindowTree.GetChildren(hWndParent))
            {
                if (!lpEnumFunc(child.Handle, lParam))
                {
                    return false;
                }
                if (!EnumChildWindows(child.Handle, lpEnumFunc, lParam))
                {
                    return false;
                }
            }
            return true;
        }

        public static IntPtr GetWindow(IntPtr hWnd, GW uCmd)
        {
            Control control = WindowTree.Find(hWnd);
            if (control == null)
            {
                return IntPtr.Zero;
            }

            if (uCmd == GW.GW_CHILD)
            {
                return control.Controls.Count > 0 ? control.Controls[0].Handle : IntPtr.Zero;
            }
            if (uCmd == GW.GW_OWNER)
            {
                var form = control as Form;
                return form != null && form.Owner != null ? form.Owner.Handle : IntPtr.Zero;
            }

            var siblings = WindowTree.GetChildren(control.Parent != null ? control.Parent.Handle : IntPtr.Zero);
            int index = siblings.IndexOf(control);
            switch (uCmd)
            {
                case GW.GW_HWNDFIRST:
                    return siblings.Count > 0 ? siblings[0].Handle : IntPtr.Zero;
                case GW.GW_HWNDLAST:
                    return siblings.Count > 0 ? siblings[siblings.Count - 1].Handle : IntPtr.Zero;
                case GW.GW_HWNDNEXT:
                    return index >= 0 && index + 1 < siblings.Count ? siblings[index + 1].Handle : IntPtr.Zero;
                case GW.GW_HWNDPREV:
                    return index > 0 ? siblings[index - 1].Handle : IntPtr.Zero;
            }
            return IntPtr.Zero;
        }

        public static IntPtr GetWindow(IntPtr hWnd, GetWindow_Cmd uCmd)
        {
            return GetWindow(hWnd, (GW)uCmd);
        }

        /// <summary>
        /// The top-level windows created on the given thread (ids as AppDomain.GetCurrentThreadId gives them).
        /// </summary>
        public static bool EnumThreadWindows(uint dwThreadId, EnumWindowsProc lpfn, IntPtr lParam)
        {
            foreach (Control window in WindowTree.GetChildren(WindowTree.DesktopHandle))
            {
                if (GetWindowThreadId(window) == dwThreadId && !lpfn(window.Handle, lParam))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Only GWL_EXSTYLE, and of it only whether a top-level window shows in the taskbar
        /// (WS_EX_APPWINDOW) or not (WS_EX_TOOLWINDOW).
        /// </summary>
        public static int GetWindowLong(IntPtr hWnd, int nIndex)
        {
            var form = WindowTree.Find(hWnd) as Form;
            if (form == null || nIndex != GWL_EXSTYLE)
            {
                return 0;
            }
            int exStyle;
            if (_exStyles.TryGetValue(hWnd, out exStyle))
            {
                return exStyle;
            }
            return form.ShowInTaskbar ? WS_EX_APPWINDOW : WS_EX_TOOLWINDOW;
        }

        /// <summary>
        /// The style is recorded, not applied: Windows Forms would recreate the window (new handle)
        /// to drop its taskbar button, which Windows never does.
        /// </summary>
        public static int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong)
        {
            var form = WindowTree.Find(hWnd) as Form;
            if (form == null || nIndex != GWL_EXSTYLE)
            {
                return 0;
            }
            int previous = GetWindowLong(hWnd, nIndex);
            _exStyles[hWnd] = dwNewLong;
            return previous;
        }

        /// <summary>
        /// The key (low byte) and shift state (high byte: 1 Shift, 2 Ctrl, 4 Alt) that type the
        /// character, or -1. The stand-in knows the US keyboard layout only, whatever the layout asked for.
        /// </summary>
        public static short VkKeyScanEx(char ch, IntPtr dwhkl)
        {
            if (ch >= 'a' && ch <= 'z')
            {
                return (short)(ch - 'a' + 'A');
            }
            if (ch >= 'A' && ch <= 'Z')
            {
                return (short)(0x100 | ch);
            }
            if (ch == ' ' || ch == '\r' || ch == '\t' || ch == '\b' || ch == (char)0x1B)
            {
                return (short)ch;
            }
            int index = UsLayoutPlain.IndexOf(ch);
            if (index >= 0)
            {
                return UsLayoutKeys[index];
            }
            index = UsLayoutShifted.IndexOf(ch);
            if (index >= 0)
            {
                return (short)(0x100 | UsLayoutKeys[index]);
            }
            // Other control characters give -1 here, where Windows maps them to keys with the Ctrl
            // bit set, such as Ctrl plus a letter.
            return -1;
        }

        public static IntPtr GetParent(IntPtr hWnd)
        {
            Control control = WindowTree.Find(hWnd);
            if (control == null)
            {
                return IntPtr.Zero;
            }
            if (control.Parent != null)
            {
                return control.Parent.Handle;
            }
            var form = control as Form;
            return form != null && form.Owner != null ? form.Owner.Handle : IntPtr.Zero;
        }

        public const uint GA_PARENT = 1;
        public const uint GA_ROOT = 2;
        public const uint GA_ROOTOWNER = 3;

        /// <summary>
        /// GA_PARENT: the parent window (not the owner); GA_ROOT: the top-level window holding it;
        /// GA_ROOTOWNER: that window's topmost owner.
        /// </summary>
        public static IntPtr GetAncestor(IntPtr hwnd, uint gaFlags)
        {
            Control control = WindowTree.Find(hwnd);
            if (control == null)
            {
                return IntPtr.Zero;
            }
            if (gaFlags == GA_PARENT)
            {
                return control.Parent != null ? control.Parent.Handle : WindowTree.DesktopHandle;
            }
            while (control.Parent != null)
            {
                control = control.Parent;
            }
            var form = control as Form;
            while (gaFlags == GA_ROOTOWNER && form != null && form.Owner != null)
            {
                form = form.Owner;
                control = form;
            }
            return control.Handle;
        }

        public static IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent)
        {
            Control child = WindowTree.Find(hWndChild);
            if (child == null)
            {
                return IntPtr.Zero;
            }
            IntPtr previous = child.Parent != null ? child.Parent.Handle : WindowTree.DesktopHandle;

            // Windows leaves the WS_CHILD and WS_POPUP styles as they were, whereas here a Form's
            // TopLevel is switched to match its new parent.
            if (WindowTree.IsDesktop(hWndNewParent))
            {
                if (child.Parent != null)
                {
                    child.Parent.Controls.Remove(child);
                }
                var form = child as Form;
                if (form != null)
                {
                    form.TopLevel = true;
                }
                return previous;
            }

            Control parent = WindowTree.Find(hWndNewParent);
            if (parent == null)
            {
                return IntPtr.Zero;
            }
            var childForm = child as Form;
            if (childForm != null)
            {
                childForm.TopLevel = false;
            }
            parent.Controls.Add(child);
            child.BringToFront();
            return previous;
        }

        public static string GetClassName(IntPtr hWnd)
        {
            Control control = WindowTree.Find(hWnd);
            return control != null ? WindowTree.GetClassName(control) : string.Empty;
        }

        public static string GetWindowText(IntPtr hWnd)
        {
            Control control = WindowTree.Find(hWnd);
            return control != null ? control.Text ?? string.Empty : string.Empty;
        }

        public static int GetDlgCtrlID(IntPtr hWnd)
        {
            Control control = WindowTree.Find(hWnd);
            return control != null ? WindowTree.GetControlId(control) : 0;
        }

        public static bool IsWindow(IntPtr hWnd)
        {
            Control control = WindowTree.Find(hWnd);
            return control != null && !control.IsDisposed;
        }

        public static bool IsWindowVisible(IntPtr hWnd)
        {
            Control control = WindowTree.Find(hWnd);
            return control != null && control.Visible;
        }

        public static bool ShowWindow(IntPtr hWnd, ShowWindowCommand nCmdShow)
        {
            Control control = WindowTree.Find(hWnd);
            if (control == null)
            {
                return false;
            }
            bool wasVisible = control.Visible;
            var form = control as Form;
            switch (nCmdShow)
            {
                case ShowWindowCommand.SW_HIDE:
                    control.Visible = false;
                    return wasVisible;
                case ShowWindowCommand.SW_SHOWMINIMIZED:
                case ShowWindowCommand.SW_MINIMIZE:
                case ShowWindowCommand.SW_SHOWMINNOACTIVE:
                    if (form != null)
                    {
                        form.WindowState = FormWindowState.Minimized;
                    }
                    break;
                case ShowWindowCommand.SW_SHOWMAXIMIZED:
                    if (form != null)
                    {
                        form.WindowState = FormWindowState.Maximized;
                    }
                    break;
                case ShowWindowCommand.SW_SHOWNORMAL:
                case ShowWindowCommand.SW_RESTORE:
                    if (form != null)
                    {
                        form.WindowState = FormWindowState.Normal;
                    }
                    break;
            }
            control.Visible = true;
            return wasVisible;
        }

        public static bool BringWindowToTop(IntPtr hWnd)
        {
            Control control = WindowTree.Find(hWnd);
            if (control == null)
            {
                return false;
            }
            control.BringToFront();
            return true;
        }

        public static bool MoveWindow(IntPtr hWnd, int x, int y, int nWidth, int nHeight, bool bRepaint)
        {
            // bRepaint is ignored; the control repaints whenever Windows Forms decides to.
            return SetWindowPos(hWnd, IntPtr.Zero, x, y, nWidth, nHeight, SWP_NOZORDER | SWP_NOACTIVATE);
        }

        public static bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint uFlags)
        {
            Control control = WindowTree.Find(hWnd);
            if (control == null)
            {
                return false;
            }
            var pos = new WindowPos { hwnd = hWnd, hwndInsertAfter = hWndInsertAfter, x = x, y = y, cx = cx, cy = cy, flags = uFlags };
            if ((uFlags & SWP_NOMOVE) != 0)
            {
                pos.x = control.Left;
                pos.y = control.Top;
            }

            SubclassWindow subclass = ComCtl32.GetSubclassWindow(hWnd);
            if (subclass != null)
            {
                subclass.SetPosition(pos);
            }
            else
            {
                ApplyPosition(control, pos);
            }
            return true;
        }

        public static bool GetWindowRect(IntPtr hWnd, out Rect lpRect)
        {
            Control control = WindowTree.Find(hWnd);
            if (control == null)
            {
                lpRect = new Rect();
                return false;
            }
            lpRect = WindowTree.ToRect(WindowTree.GetScreenBounds(control));
            return true;
        }

        public static bool GetClientRect(IntPtr hWnd, out Rect lpRect)
        {
            Control control = WindowTree.Find(hWnd);
            if (control == null)
            {
                lpRect = new Rect();
                return false;
            }
            lpRect = new Rect(0, 0, control.ClientSize.Width, control.ClientSize.Height);
            return true;
        }

        public static bool GetWindowInfo(IntPtr hwnd, out WindowInfo pwi)
        {
            pwi = new WindowInfo();
            Control control = WindowTree.Find(hwnd);
            if (control == null)
            {
                return false;
            }
            // Only cbSize, rcWindow and rcClient are filled. The style, extended style, status,
            // border sizes and other fields stay zero, unlike Windows.
            pwi.cbSize = (uint)System.Runtime.InteropServices.Marshal.SizeOf(typeof(WindowInfo));
            pwi.rcWindow = WindowTree.ToRect(WindowTree.GetScreenBounds(control));
            pwi.rcClient = WindowTree.ToRect(control.RectangleToScreen(control.ClientRectangle));
            return true;
        }

        public static bool ScreenToClient(IntPtr hWnd, ref Point lpPoint)
        {
            Control control = WindowTree.Find(hWnd);
            if (control == null)
            {
                return false;
            }
            lpPoint = control.PointToClient(lpPoint);
            return true;
        }

        public static bool OffsetRect(ref Rect lprc, int dx, int dy)
        {
            lprc.Left += dx;
            lprc.Right += dx;
            lprc.Top += dy;
            lprc.Bottom += dy;
            return true;
        }

        public static bool InvalidateRect(IntPtr hWnd, IntPtr lpRect, bool bErase)
        {
            Control control = WindowTree.Find(hWnd);
            if (control == null)
            {
                return false;
            }
            // lpRect and bErase are ignored, so the whole control and all its children are
            // invalidated.
            control.Invalidate(true);
            return true;
        }

        public static IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            Control control = WindowTree.Find(hWnd);
            if (control == null)
            {
                return IntPtr.Zero;
            }
            SubclassWindow subclass = ComCtl32.GetSubclassWindow(hWnd);
            if (subclass != null)
            {
                return subclass.Send(msg, wParam, lParam);
            }
            // The window procedure runs on the calling thread, where Windows would run it on the
            // thread that owns the window and wait.
            return ComCtl32.CallWindowProcedure(control, hWnd, msg, wParam, lParam);
        }

        public static bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            Control control = WindowTree.Find(hWnd);
            if (control == null)
            {
                return false;
            }
            // The message never enters the thread's message queue as itself; instead, the
            // control's thread later calls SendMessage with it.
            control.BeginInvoke(new Action(() => SendMessage(hWnd, msg, wParam, lParam)));
            return true;
        }

        public static IntPtr CallWindowProc(IntPtr lpPrevWndFunc, IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam)
        {
            // lpPrevWndFunc is ignored, so the control's own WndProc always runs.
            return ComCtl32.CallWindowProcedure(WindowTree.Find(hWnd), hWnd, msg, wParam, lParam);
        }

        public static IntPtr GetFocus()
        {
            Control focused = WindowTree.GetFocused();
            return focused != null ? focused.Handle : IntPtr.Zero;
        }

        public static IntPtr SetFocus(IntPtr hWnd)
        {
            IntPtr previous = GetFocus();
            Control control = WindowTree.Find(hWnd);
            if (control == null)
            {
                return IntPtr.Zero;
            }
            control.Focus();
            return previous;
        }

        public static IntPtr GetActiveWindow()
        {
            Form form = Form.ActiveForm;
            return form != null ? form.Handle : IntPtr.Zero;
        }

        public static IntPtr GetForegroundWindow()
        {
            // Windows gives the foreground window of the whole desktop, possibly one of another
            // process; here it is only this process's active form.
            return GetActiveWindow();
        }

        public static bool ReleaseCapture()
        {
            // Capture is released only when the focused control holds it, where Windows releases
            // it from whichever window of the thread has it.
            Control focused = WindowTree.GetFocused();
            if (focused != null && focused.Capture)
            {
                focused.Capture = false;
            }
            return true;
        }

        public static bool GetCaretPos(out Point lpPoint)
        {
            // Only the focused text box has a caret here, where Windows reports the caret of any
            // window that created one.
            var textBox = WindowTree.GetFocused() as TextBoxBase;
            if (textBox == null)
            {
                lpPoint = Point.Empty;
                return false;
            }
            lpPoint = textBox.GetPositionFromCharIndex(textBox.SelectionStart);
            return true;
        }

        public static short GetKeyState(int nVirtKey)
        {
            const short Pressed = unchecked((short)0x8000);
            Keys modifiers = Control.ModifierKeys;
            MouseButtons buttons = Control.MouseButtons;
            // Only the mouse buttons, Shift, Ctrl, Alt and the three lock keys are known; every
            // other key reads as up and untoggled. The left and right modifier keys share one
            // state, and the lock keys give only the toggle bit, never the pressed bit.
            switch (nVirtKey)
            {
                case 0x01:
                    return (buttons & MouseButtons.Left) != 0 ? Pressed : (short)0;
                case 0x02:
                    return (buttons & MouseButtons.Right) != 0 ? Pressed : (short)0;
                case 0x04:
                    return (buttons & MouseButtons.Middle) != 0 ? Pressed : (short)0;
                case 0x10:
                case 0xA0:
                case 0xA1:
                    return (modifiers & Keys.Shift) != 0 ? Pressed : (short)0;
                case 0x11:
                case 0xA2:
                case 0xA3:
                    return (modifiers & Keys.Control) != 0 ? Pressed : (short)0;
                case 0x12:
                case 0xA4:
                case 0xA5:
                    return (modifiers & Keys.Alt) != 0 ? Pressed : (short)0;
                case 0x14:
                case 0x90:
                case 0x91:
                    return Control.IsKeyLocked((Keys)nVirtKey) ? (short)1 : (short)0;
            }
            return 0;
        }

        /// <summary>
        /// The stand-in's device contexts are all memory DCs: none belongs to a window.
        /// </summary>
        public static IntPtr WindowFromDC(IntPtr hDC)
        {
            return IntPtr.Zero;
        }

        public static IntPtr GetThreadDpiAwarenessContext()
        {
            // With nothing set, the UNAWARE pseudo-handle (-1) is returned. Windows returns an
            // internal context value, which must be compared with AreDpiAwarenessContextsEqual
            // rather than against the constants.
            return _threadDpiAwarenessContext == IntPtr.Zero ? DpiAwarenessContextUnaware : _threadDpiAwarenessContext;
        }

        public static IntPtr SetThreadDpiAwarenessContext(IntPtr dpiContext)
        {
            if (GetAwarenessFromDpiAwarenessContext(dpiContext) == DPI_AWARENESS.DPI_AWARENESS_INVALID)
            {
                return IntPtr.Zero;
            }
            IntPtr previous = GetThreadDpiAwarenessContext();
            _threadDpiAwarenessContext = dpiContext;
            return previous;
        }

        public static IntPtr GetWindowDpiAwarenessContext(IntPtr hwnd)
        {
            // Every window reads as DPI unaware here, whatever the thread's context was when it
            // was created.
            return WindowTree.Find(hwnd) != null ? DpiAwarenessContextUnaware : IntPtr.Zero;
        }

        public static DPI_AWARENESS GetAwarenessFromDpiAwarenessContext(IntPtr value)
        {
            switch (value.ToInt64())
            {
                case -1:
                case -5:
                    return DPI_AWARENESS.DPI_AWARENESS_UNAWARE;
                case -2:
                    return DPI_AWARENESS.DPI_AWARENESS_SYSTEM_AWARE;
                case -3:
                case -4:
                    return DPI_AWARENESS.DPI_AWARENESS_PER_MONITOR_AWARE;
            }
            return DPI_AWARENESS.DPI_AWARENESS_INVALID;
        }

        private static uint GetWindowThreadId(Control window)
        {
#pragma warning disable 618
            return window.InvokeRequired ? (uint)window.Invoke(new Func<uint>(() => (uint)AppDomain.GetCurrentThreadId())) : (uint)AppDomain.GetCurrentThreadId();
#pragma warning restore 618
        }

        internal static WindowPos GetPosition(Control control, uint flags)
        {
            return new WindowPos
            {
                hwnd = control.Handle,
                x = control.Left,
                y = control.Top,
                cx = control.Width,
                cy = control.Height,
                flags = flags | SWP_NOZORDER | SWP_NOACTIVATE
            };
        }

        internal static void ApplyPosition(Control control, WindowPos pos)
        {
            // Unlike Windows, SWP_NOSIZE and SWP_SHOWWINDOW are not read. The size is always set,
            // clamped at zero, and this method only ever hides the window, never shows it.
            BoundsSpecified specified = BoundsSpecified.Size;
            if ((pos.flags & SWP_NOMOVE) == 0)
            {
                specified |= BoundsSpecified.Location;
            }
            control.SetBounds(pos.x, pos.y, Math.Max(pos.cx, 0), Math.Max(pos.cy, 0), specified);

            if ((pos.flags & SWP_NOZORDER) == 0)
            {
                // Besides HWND_BOTTOM (1), only a sibling handle is placed. HWND_TOPMOST and
                // HWND_NOTOPMOST just bring the control to the front, without any topmost state.
                if (pos.hwndInsertAfter == new IntPtr(1))
                {
                    control.SendToBack();
                }
                else
                {
                    Control after = WindowTree.Find(pos.hwndInsertAfter);
                    if (after != null && control.Parent != null && after.Parent == control.Parent)
                    {
                        control.Parent.Controls.SetChildIndex(control, control.Parent.Controls.GetChildIndex(after) + 1);
                    }
                    else
                    {
                        control.BringToFront();
                    }
                }
            }
            if ((pos.flags & SWP_HIDEWINDOW) != 0)
            {
                control.Visible = false;
            }
        }
    }
}
