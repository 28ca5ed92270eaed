// Stand-in for the user32 thread hooks (SetWindowsHookEx / CallNextHookEx / UnhookWindowsHookEx).
// WH_KEYBOARD is done with a Windows Forms message filter on the hooking thread: each key message
// is reported (HC_ACTION, virtual key in wParam, keystroke flags in lParam) before the window gets
// it, and a cancelled one is not delivered.
using System;
using System.Windows.Forms;

namespace SolvaTra.Common.Win32
{
    public class HookApi : IDisposable, IMessageFilter
    {
        private const int WM_KEYDOWN = 0x0100;
        private const int WM_KEYUP = 0x0101;
        private const int WM_SYSKEYDOWN = 0x0104;
        private const int WM_SYSKEYUP = 0x0105;
        private const int HC_ACTION = 0;

        private bool _hooked;

        public event EventHandler<HookEventArgs> Message;

        public void SetTheHook(WH_TYPE_ID hookType, uint threadId)
        {
            if (_hooked)
            {
                throw new InvalidOperationException("The hook is already set");
            }
            if (hookType != WH_TYPE_ID.WH_KEYBOARD)
            {
                throw new NotSupportedException("Hook type not available: " + hookType);
            }
            Application.AddMessageFilter(this);
            _hooked = true;
        }

        public void Dispose()
        {
            if (_hooked)
            {
                Application.RemoveMessageFilter(this);
                _hooked = false;
            }
        }

        public bool PreFilterMessage(ref Message m)
        {
            EventHandler<HookEventArgs> handler = Message;
            if (handler == null)
            {
                return false;
            }

            bool keyUp = m.Msg == WM_KEYUP || m.Msg == WM_SYSKEYUP;
            if (!keyUp && m.Msg != WM_KEYDOWN && m.Msg != WM_SYSKEYDOWN)
            {
                return false;
            }
            long flags = m.LParam.ToInt64() & 0x3FFFFFFF;
            if (keyUp)
            {
                flags |= 0xC0000000L;
            }
            var args = new HookEventArgs { nCode = HC_ACTION, wParam = m.WParam, lParam = new IntPtr(unchecked((int)flags)) };

            handler(this, args);
            return args.Cancel;
        }
    }
}
