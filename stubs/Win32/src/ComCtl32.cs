// Stand-in for the comctl32 window subclassing calls (SetWindowSubclass, RemoveWindowSubclass,
// DefSubclassProc), done over the Windows Forms window tree.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SolvaTra.Common.Win32
{
    public static class ComCtl32
    {
        public delegate IntPtr SubclassProc(IntPtr hWnd, int uMsg, IntPtr wParam, IntPtr lParam, UIntPtr uIdSubclass, IntPtr dwRefData);

        private static readonly Dictionary<IntPtr, SubclassWindow> _windows = new Dictionary<IntPtr, SubclassWindow>();

        public static bool SetWindowSubclass(IntPtr hWnd, SubclassProc pfnSubclass, UIntPtr uIdSubclass, IntPtr dwRefData)
        {
            // Windows refuses to subclass a window owned by another thread; this stub makes no
            // thread check, and fails only for a null procedure or for a handle that is not a
            // Windows Forms control of this process.
            if (pfnSubclass == null || WindowTree.Find(hWnd) == null)
            {
                return false;
            }

            SubclassWindow window;
            if (!_windows.TryGetValue(hWnd, out window))
            {
                window = new SubclassWindow(hWnd);
                _windows[hWnd] = window;
            }
            window.Add(pfnSubclass, uIdSubclass, dwRefData);
            return true;
        }

        public static bool RemoveWindowSubclass(IntPtr hWnd, SubclassProc pfnSubclass, UIntPtr uIdSubclass)
        {
            SubclassWindow window;
            if (!_windows.TryGetValue(hWnd, out window) || !window.Remove(pfnSubclass, uIdSubclass))
            {
                return false;
            }
            if (window.IsEmpty)
            {
                _windows.Remove(hWnd);
                window.Detach();
            }
            return true;
        }

        public static IntPtr DefSubclassProc(IntPtr hWnd, int uMsg, IntPtr wParam, IntPtr lParam)
        {
            SubclassWindow window;
            if (_windows.TryGetValue(hWnd, out window))
            {
                return window.CallNext(uMsg, wParam, lParam);
            }
            return CallWindowProcedure(WindowTree.Find(hWnd), hWnd, uMsg, wParam, lParam);
        }

        internal static void Forget(IntPtr hWnd)
        {
            _windows.Remove(hWnd);
        }

        internal static SubclassWindow GetSubclassWindow(IntPtr hWnd)
        {
            SubclassWindow window;
            _windows.TryGetValue(hWnd, out window);
            return window;
        }

        internal static IntPtr CallWindowProcedure(Control control, IntPtr hWnd, int uMsg, IntPtr wParam, IntPtr lParam)
        {
            if (control == null || control.IsDisposed)
            {
                return IntPtr.Zero;
            }
            Message message = Message.Create(hWnd, uMsg, wParam, lParam);
            var args = new object[] { message };
            typeof(Control).GetMethod("WndProc", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .Invoke(control, args);
            return ((Message)args[0]).Result;
        }
    }
}
