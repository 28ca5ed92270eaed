/*
 * CustomSubclass handler; setting handled makes the return value the message result.
 */
using System;

namespace SolvaTra.Common.Win32
{
    public delegate IntPtr WndProcCallback(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, IntPtr refData, ref bool handled);
}
