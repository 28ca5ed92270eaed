/*
 * Attaches a managed procedure to one native window through the common-controls subclass API and
 * offers that window's messages to the OnCallWndProc handlers. Setting Handle moves the subclass:
 * the old window is released before the new one is subclassed, and zero leaves none. Handlers take
 * their turn in order; the first one that sets handled supplies the result and the rest are
 * skipped. If none does, DefSubclassProc passes the message on.
 */
using System;
using System.Reflection;
using SolvaTra.Common.Logging;

namespace SolvaTra.Common.Win32
{
    /// <summary>
    /// Subclasses one window: every message goes to OnCallWndProc first; a handler that sets handled
    /// decides the result, otherwise the message goes on to the window's own procedure.
    /// </summary>
    public class CustomSubclass : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly string _name;
        /// <summary>
        /// Kept in a field so the delegate handed to native code stays alive, and so
        /// RemoveWindowSubclass gets the same procedure and id that SetWindowSubclass registered.
        /// </summary>
        private readonly ComCtl32.SubclassProc _subclassProc;
        private IntPtr _handle;

        public event WndProcCallback OnCallWndProc;

        public CustomSubclass(string name)
        {
            _name = name;
            _subclassProc = SubclassProc;
        }

        public CustomSubclass(string name, IntPtr handle)
            : this(name)
        {
            Handle = handle;
        }

        public IntPtr Handle
        {
            get { return _handle; }
            set
            {
                if (_handle == value)
                {
                    return;
                }
                Release();
                _handle = value;
                // A failed subclass is only logged; the handle is still stored.
                if (_handle != IntPtr.Zero && !ComCtl32.SetWindowSubclass(_handle, _subclassProc, UIntPtr.Zero, IntPtr.Zero))
                {
                    _log.WarnFormat("Failed to subclass window [{0}] [0x{1}]", _name, _handle.ToString("x"));
                }
            }
        }

        public void Dispose()
        {
            Release();
            // Zeroing after Release makes a second Dispose do nothing.
            _handle = IntPtr.Zero;
        }

        private void Release()
        {
            if (_handle != IntPtr.Zero)
            {
                ComCtl32.RemoveWindowSubclass(_handle, _subclassProc, UIntPtr.Zero);
            }
        }

        private IntPtr SubclassProc(IntPtr hWnd, int uMsg, IntPtr wParam, IntPtr lParam, UIntPtr uIdSubclass, IntPtr dwRefData)
        {
            WndProcCallback handlers = OnCallWndProc;
            if (handlers != null)
            {
                foreach (WndProcCallback handler in handlers.GetInvocationList())
                {
                    // Reset for each handler so one handler's flag never counts for the next. An
                    // exception from a handler is logged, and the next handler still runs.
                    bool handled = false;
                    try
                    {
                        IntPtr result = handler(hWnd, uMsg, wParam, lParam, dwRefData, ref handled);
                        if (handled)
                        {
                            return result;
                        }
                    }
                    catch (Exception ex)
                    {
                        _log.ErrorFormatEx("Exception in subclass window procedure [{0}] [0x{1:x}]", ex, _name, uMsg);
                    }
                }
            }
            return ComCtl32.DefSubclassProc(hWnd, uMsg, wParam, lParam);
        }
    }
}
