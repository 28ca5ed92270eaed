using System;
using System.Windows.Forms;

namespace CommonUI
{
    /// <summary>
    /// A window handle as an owner for dialogs.
    /// </summary>
    public class WindowWrapper : IWin32Window
    {
        private readonly IntPtr _handle;

        public WindowWrapper(IntPtr handle)
        {
            _handle = handle;
        }

        public IntPtr Handle
        {
            get { return _handle; }
        }
    }
}
