// Part of the stand-in for the user32 windows hooks (SetWindowsHookEx): the arguments of one hook call.
using System;

namespace SolvaTra.Common.Win32
{
    public class HookEventArgs : EventArgs
    {
        public int nCode;
        public IntPtr wParam;
        public IntPtr lParam;
        public bool Cancel;
    }
}
