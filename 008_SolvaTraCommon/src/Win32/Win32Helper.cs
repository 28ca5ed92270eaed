using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace SolvaTra.Common.Win32
{
    /// <summary>
    /// Window helpers built over the user32 calls.
    /// </summary>
    public static class Win32Helper
    {
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_CHAR = 0x0102;
        private const int WM_SYSKEYDOWN = 0x0104;
        private const int WM_SYSCHAR = 0x0106;

        /// <summary>
        /// Splits a 32-bit message parameter into its low and high 16-bit words (e.g. the x and y
        /// of a mouse message).
        /// </summary>
        public struct HighLowWord
        {
            public uint Number;

            public int Low
            {
                get { return (short)(Number & 0xFFFF); }
            }

            public int High
            {
                get { return (short)(Number >> 16); }
            }
        }

        /// <summary>
        /// Finds a child window by title, class and control id (null or empty title/class and id 0
        /// match any). Only direct children are searched unless directChildrenOnly is false; index
        /// picks the n-th match.
        /// </summary>
        public static IntPtr FindChildWindow(IntPtr parent, string title, string className = null, long controlId = 0, bool directChildrenOnly = true, int index = 0)
        {
            if (parent == IntPtr.Zero)
            {
                return IntPtr.Zero;
            }

            IEnumerable<IntPtr> candidates = directChildrenOnly ? GetDirectChildWindows(parent) : GetChildWindows(parent);
            int found = 0;
            foreach (IntPtr child in candidates)
            {
                if (!string.IsNullOrEmpty(title) && !string.Equals(User32.GetWindowText(child), title, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (!string.IsNullOrEmpty(className) && !string.Equals(User32.GetClassName(child), className, StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                if (controlId != 0 && User32.GetDlgCtrlID(child) != controlId)
                {
                    continue;
                }
                if (found == index)
                {
                    return child;
                }
                found++;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Follows a path of window classes ("cls\cls\...") down from the parent, one level of
        /// direct children per step.
        /// </summary>
        public static IntPtr FindChildWindowByPath(IntPtr parent, string path)
        {
            IntPtr current = parent;
            foreach (string className in path.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (current == IntPtr.Zero)
                {
                    break;
                }
                current = User32.FindWindowEx(current, IntPtr.Zero, className, null);
            }
            return current;
        }

        /// <summary>
        /// All descendant windows, in enumeration order.
        /// </summary>
        public static List<IntPtr> GetChildWindows(IntPtr parent)
        {
            var result = new List<IntPtr>();
            User32.EnumChildWindows(parent, (hwnd, lParam) =>
            {
                result.Add(hwnd);
                return true;
            }, IntPtr.Zero);
            return result;
        }

        public static Rect GetClientRect(IntPtr handle)
        {
            Rect rect;
            User32.GetClientRect(handle, out rect);
            return rect;
        }

        public static Rect GetWindowRect(this IntPtr handle)
        {
            Rect rect;
            User32.GetWindowRect(handle, out rect);
            return rect;
        }

        public static string GetWindowTitle(IntPtr handle)
        {
            return User32.GetWindowText(handle);
        }

        public static string GetWindowClass(IntPtr handle)
        {
            return User32.GetClassName(handle);
        }

        /// <summary>
        /// The top-level windows of the thread.
        /// </summary>
        public static List<IntPtr> GetThreadMainWindowHandles(uint threadId)
        {
            var result = new List<IntPtr>();
            User32.EnumThreadWindows(threadId, (hwnd, lParam) =>
            {
                result.Add(hwnd);
                return true;
            }, IntPtr.Zero);
            return result;
        }

        /// <summary>
        /// Makes the window a tool window, so it has no taskbar button.
        /// </summary>
        public static void HideWindowFromToolbar(IntPtr handle)
        {
            int exStyle = User32.GetWindowLong(handle, User32.GWL_EXSTYLE);
            User32.SetWindowLong(handle, User32.GWL_EXSTYLE, (exStyle | User32.WS_EX_TOOLWINDOW) & ~User32.WS_EX_APPWINDOW);
        }

        /// <summary>
        /// The key combination that types the character in the given keyboard layout; the shortcut
        /// then only matches while that layout is active.
        /// </summary>
        public static KeyboardShortcut GetKeyboardShortcutForChar(char character, InputLanguage inputLanguage)
        {
            short keyScan = User32.VkKeyScanEx(character, inputLanguage.Handle);
            if (keyScan == -1)
            {
                throw new ArgumentException(string.Format("No key types [{0}] in the layout [{1}]", character, inputLanguage.LayoutName));
            }
            int shiftState = (keyScan >> 8) & 0xFF;
            return new KeyboardShortcut((shiftState & 2) != 0, (shiftState & 1) != 0, (shiftState & 4) != 0, (Keys)(keyScan & 0xFF), inputLanguage);
        }

        /// <summary>
        /// The window rectangle of handle relative to the top-left corner of the given window rectangle.
        /// </summary>
        public static Rect GetWindowClientRect(IntPtr handle, Rect parentWindowRect)
        {
            Rect rect = GetWindowRect(handle);
            User32.OffsetRect(ref rect, -parentWindowRect.Left, -parentWindowRect.Top);
            return rect;
        }

        /// <summary>
        /// The window position as SetWindowPos takes it: relative to the parent's client area.
        /// </summary>
        public static WindowPos GetWindowsPos(IntPtr handle)
        {
            Rect rect = GetWindowRect(handle);
            var topLeft = new Point(rect.Left, rect.Top);
            IntPtr parent = User32.GetParent(handle);
            if (parent != IntPtr.Zero)
            {
                User32.ScreenToClient(parent, ref topLeft);
            }
            return new WindowPos
            {
                hwnd = handle,
                x = topLeft.X,
                y = topLeft.Y,
                cx = rect.Right - rect.Left,
                cy = rect.Bottom - rect.Top
            };
        }

        public static WindowPos ReadWindowPosFromPtr(IntPtr ptr)
        {
            return (WindowPos)Marshal.PtrToStructure(ptr, typeof(WindowPos));
        }

        public static void WriteWindowsPosToPtr(WindowPos windowPos, IntPtr ptr)
        {
            Marshal.StructureToPtr(windowPos, ptr, false);
        }

        public static void Invalidate(IntPtr handle, bool erase)
        {
            User32.InvalidateRect(handle, IntPtr.Zero, erase);
        }

        public static bool EmptySize(IntPtr handle)
        {
            Rect rect = GetWindowRect(handle);
            return rect.Right - rect.Left == 0 || rect.Bottom - rect.Top == 0;
        }

        /// <summary>
        /// Applies the show command to every direct child of the parent except the two given windows.
        /// </summary>
        public static void ShowTopControls(IntPtr parent, ShowWindowCommand command, IntPtr except1, IntPtr except2)
        {
            foreach (IntPtr child in GetDirectChildWindows(parent))
            {
                if (child != except1 && child != except2)
                {
                    User32.ShowWindow(child, command);
                }
            }
        }

        public static void SendKeyPressMessage(IntPtr handle, IntPtr wParam, IntPtr lParam, bool systemKey, bool post)
        {
            SendOrPost(handle, systemKey ? WM_SYSKEYDOWN : WM_KEYDOWN, wParam, lParam, post);
        }

        /// <summary>
        /// Sends the character the virtual key in wParam types (with the Shift/Control state of now).
        /// </summary>
        public static void SendKeyCharMessage(IntPtr handle, IntPtr wParam, IntPtr lParam, bool systemKey, bool post)
        {
            int character = GetCharForVirtualKey(wParam.ToInt32());
            if (character != 0)
            {
                SendOrPost(handle, systemKey ? WM_SYSCHAR : WM_CHAR, new IntPtr(character), lParam, post);
            }
        }

        public static bool Is64BitProcess()
        {
            return Environment.Is64BitProcess;
        }

        public static bool IsAeroEnabled()
        {
            bool enabled;
            return Dwmapi.DwmIsCompositionEnabled(out enabled) == 0 && enabled;
        }

        private static IEnumerable<IntPtr> GetDirectChildWindows(IntPtr parent)
        {
            IntPtr child = User32.GetWindow(parent, GW.GW_CHILD);
            while (child != IntPtr.Zero)
            {
                yield return child;
                child = User32.GetWindow(child, GW.GW_HWNDNEXT);
            }
        }

        private static void SendOrPost(IntPtr handle, int msg, IntPtr wParam, IntPtr lParam, bool post)
        {
            if (post)
            {
                User32.PostMessage(handle, msg, wParam, lParam);
            }
            else
            {
                User32.SendMessage(handle, msg, wParam, lParam);
            }
        }

        private static int GetCharForVirtualKey(int virtualKey)
        {
            bool control = (User32.GetKeyState(0x11) & 0x8000) != 0;
            bool shift = (User32.GetKeyState(0x10) & 0x8000) != 0;
            if (virtualKey >= 'A' && virtualKey <= 'Z')
            {
                if (control)
                {
                    return virtualKey - 'A' + 1;
                }
                return shift ? virtualKey : virtualKey + ('a' - 'A');
            }
            if (virtualKey >= '0' && virtualKey <= '9' && !shift && !control)
            {
                return virtualKey;
            }
            switch (virtualKey)
            {
                case 0x08:
                case 0x09:
                case 0x0D:
                case 0x1B:
                case 0x20:
                    return virtualKey;
            }
            return 0;
        }
    }
}
