using System;

namespace SolvaTra.Common.Win32
{
    /// <summary>
    /// A registered shortcut was pressed while ForgroundWindow was the active window; a handler that
    /// sets Cancel keeps the key from the window.
    /// </summary>
    public class KeyboardShorcutPressedEventArgs : EventArgs
    {
        public KeyboardShorcutPressedEventArgs(KeyboardShortcut shortcut, IntPtr forgroundWindow)
        {
            Shortcut = shortcut;
            ForgroundWindow = forgroundWindow;
        }

        public KeyboardShortcut Shortcut { get; private set; }

        public IntPtr ForgroundWindow { get; private set; }

        public bool Cancel { get; set; }
    }
}
