using System;
using Office.Common.Interop;

namespace Office.Common.CommandBarUtils
{
    /// <summary>
    /// A click on a command bar button of one host window.
    /// </summary>
    public class CommandBarClickArgs : EventArgs
    {
        public CommandBarClickArgs(ICommandBarButton control, IntPtr windowHandle)
        {
            Control = control;
            WindowHanlde = windowHandle;
        }

        public ICommandBarButton Control { get; private set; }

        public IntPtr WindowHanlde { get; private set; }
    }
}
