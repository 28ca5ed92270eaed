using System;
using Office.Common.Interop;

namespace Office.Common.CommandBarUtils
{
    /// <summary>
    /// A command bar control just created in one host window; Window is what the bar was created
    /// for (the explorer, or the inspector with its item).
    /// </summary>
    public class CommandBarCreatedArgs : EventArgs
    {
        public CommandBarCreatedArgs(ICommandBarControl control, IntPtr windowHandle, object window)
        {
            Control = control;
            WindowHanlde = windowHandle;
            Window = window;
        }

        public ICommandBarControl Control { get; private set; }

        public IntPtr WindowHanlde { get; private set; }

        public object Window { get; private set; }
    }
}
