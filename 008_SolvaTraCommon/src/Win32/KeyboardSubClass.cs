/*
 * Installs a keyboard hook for the calling thread while anything needs it and matches each key
 * press against the registered shortcuts. Register and unregister calls only change a flag or a
 * window set and then call UpdateHook, which creates or disposes the hook to match. Each press is
 * checked with its modifier state. The first matching shortcut, in insertion order, goes to
 * Pressed with the foreground window, and the handler's Cancel is copied back to the hook.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Common.Win32
{
    /// <summary>
    /// Watches the keyboard of the UI thread for the registered shortcuts and raises Pressed for each
    /// press of one. The keyboard hook is on while the global hook or any window is registered.
    /// </summary>
    public class KeyboardSubClass : IDisposable
    {
        /// <summary>
        /// Hook code for a message that should be processed; other codes are ignored.
        /// </summary>
        private const int HcAction = 0;
        private const int VkShift = 0x10;
        private const int VkControl = 0x11;
        private const int VkMenu = 0x12;
        /// <summary>
        /// Bit 31 of the keyboard hook lParam, set on key release.
        /// </summary>
        private const long KeyUpFlag = 0x80000000L;
        /// <summary>
        /// Bit 29 of lParam, set when Alt is held.
        /// </summary>
        private const long AltDownFlag = 0x20000000L;

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly List<KeyboardShortcut> _shortcuts = new List<KeyboardShortcut>();
        /// <summary>
        /// Only the count matters here: the set decides whether the hook is needed. A handle
        /// registered twice is removed by one unregister call.
        /// </summary>
        private readonly HashSet<IntPtr> _windows = new HashSet<IntPtr>();
        private bool _global;
        private HookApi _hookApi;

        public event EventHandler<KeyboardShorcutPressedEventArgs> Pressed;

        public void AddKeyboardShortcut(KeyboardShortcut shortcut)
        {
            if (shortcut == null)
            {
                throw new ArgumentNullException("shortcut");
            }
            lock (_shortcuts)
            {
                _shortcuts.Add(shortcut);
            }
        }

        public void RegisterGlobalHook()
        {
            _global = true;
            UpdateHook();
        }

        public void UnRegisterGlobalHook()
        {
            _global = false;
            UpdateHook();
        }

        public void RegisterWindowHandle(IntPtr handle)
        {
            _windows.Add(handle);
            UpdateHook();
        }

        public void UnRegisterWindowHandle(IntPtr handle)
        {
            _windows.Remove(handle);
            UpdateHook();
        }

        public void Dispose()
        {
            _global = false;
            _windows.Clear();
            UpdateHook();
        }

        private void UpdateHook()
        {
            bool needed = _global || _windows.Count > 0;
            if (needed && _hookApi == null)
            {
                _hookApi = new HookApi();
                _hookApi.Message += OnHookMessage;
                // The hook is tied to the id of the thread that makes the first registration.
                _hookApi.SetTheHook(WH_TYPE_ID.WH_KEYBOARD, CommonUtils.GetCurrentThreadId());
            }
            else if (!needed && _hookApi != null)
            {
                _hookApi.Message -= OnHookMessage;
                _hookApi.Dispose();
                _hookApi = null;
            }
        }

        private void OnHookMessage(object sender, HookEventArgs arg)
        {
            long flags = arg.lParam.ToInt64();
            if (arg.nCode != HcAction || (flags & KeyUpFlag) != 0)
            {
                return;
            }

            // Masking with KeyCode drops any modifier bits, leaving the virtual key.
            var key = (Keys)arg.wParam.ToInt32() & Keys.KeyCode;
            bool control = IsKeyDown(VkControl);
            bool shift = IsKeyDown(VkShift);
            // Either source counts as Alt down.
            bool alt = IsKeyDown(VkMenu) || (flags & AltDownFlag) != 0;
            InputLanguage currentLanguage = InputLanguage.CurrentInputLanguage;

            KeyboardShortcut pressed = null;
            // The lock lets AddKeyboardShortcut run on another thread; the handler is called only
            // after the lock is released.
            lock (_shortcuts)
            {
                foreach (KeyboardShortcut shortcut in _shortcuts)
                {
                    if (shortcut.Matches(control, shift, alt, key, currentLanguage))
                    {
                        pressed = shortcut;
                        break;
                    }
                }
            }

            EventHandler<KeyboardShorcutPressedEventArgs> handler = Pressed;
            if (pressed == null || handler == null)
            {
                return;
            }

            var args = new KeyboardShorcutPressedEventArgs(pressed, User32.GetForegroundWindow());
            try
            {
                handler(this, args);
            }
            catch (Exception ex)
            {
                _log.ErrorFormatEx("Exception in keyboard shortcut handler [{0}]", ex, pressed);
            }
            // Copied even when the handler threw, so any Cancel set before the exception still
            // applies.
            arg.Cancel = args.Cancel;
        }

        private static bool IsKeyDown(int virtualKey)
        {
            // The high bit of GetKeyState is set while the key is down.
            return (User32.GetKeyState(virtualKey) & 0x8000) != 0;
        }
    }
}
