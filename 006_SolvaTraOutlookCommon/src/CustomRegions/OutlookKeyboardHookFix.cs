/*
 * Installs a keyboard hook on the current thread and, for a chosen set of keys, sends them
 * straight to the focused window as messages when that window is a Windows Forms control outside
 * any form, then cancels the original event. Every action-code event first checks whether focus is
 * in Outlook's search text box; if so it raises a search-textbox event and stops. Otherwise the
 * key is matched against the Ctrl set when either Control key is down, or against the navigation
 * set. Both sets are chosen at construction from the version checks. A stopwatch makes the next
 * qualifying event within one second after a resend get cancelled without being sent again.
 */
namespace SolvaTra.Outlook.Common.CustomRegions
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using SolvaTra.Common.Context;
    using SolvaTra.Common.Logging;
    using SolvaTra.Common.Utilities;
    using SolvaTra.Common.Win32;
    using SolvaTra.Outlook.Common.Entities;
    using SolvaTra.Outlook.Common.Events;
    using SolvaTra.Outlook.Common.Interop;

    internal sealed class OutlookKeyboardHookFix : IDisposable
    {
        private const int HcAction = 0;

        /// <summary>
        /// Window in milliseconds after a resend during which the next qualifying event is
        /// cancelled instead of being resent.
        /// </summary>
        private const long HookFixIntervalThreshold = 1000L;

        /// <summary>
        /// Mask for the high-order bit of GetKeyState, which is set while the key is down.
        /// </summary>
        private const int KeyPressedToggle = 0x8000;

        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly HashSet<System.Windows.Forms.Keys> navigationKeys;

        private readonly HashSet<System.Windows.Forms.Keys> ctrlKeys;

        private readonly HookApi hookApi;

        /// <summary>
        /// Not readonly: ProcessKeyboardHook replaces it with a freshly started instance after each
        /// resend.
        /// </summary>
        private Stopwatch stopwatch;
        public OutlookKeyboardHookFix()
        {
            this.navigationKeys = new HashSet<System.Windows.Forms.Keys>();
            this.ctrlKeys = new HashSet<System.Windows.Forms.Keys>();
            this.stopwatch = new Stopwatch();
            Log.Info("Init hook API...");
            this.hookApi = new HookApi();
            this.hookApi.Message += this.OnHookMessage;
            // The hook is set for the calling thread's id, so only that thread's keyboard input
            // reaches OnHookMessage.
            this.hookApi.SetTheHook(WH_TYPE_ID.WH_KEYBOARD, CommonUtils.GetCurrentThreadId());
            // The version-specific sets replace the empty ones created above; the Is2003 branch
            // also includes the arrow keys, Delete, Home and End.
            if (SolvaTraContext.Is2003())
            {
                this.navigationKeys = new HashSet<System.Windows.Forms.Keys>()
                                                    {
                                                        System.Windows.Forms.Keys.Back, 
                                                        System.Windows.Forms.Keys.Escape, 
                                                        System.Windows.Forms.Keys.Right, 
                                                        System.Windows.Forms.Keys.Left, 
                                                        System.Windows.Forms.Keys.Delete,
                                                        System.Windows.Forms.Keys.Home, 
                                                        System.Windows.Forms.Keys.End, 
                                                        System.Windows.Forms.Keys.Return
                                                    };
            }
            else
            {
                this.navigationKeys = new HashSet<System.Windows.Forms.Keys>()
                                                    {
                                                        System.Windows.Forms.Keys.Back, 
                                                        System.Windows.Forms.Keys.Escape, 
                                                        System.Windows.Forms.Keys.Return
                                                    };
            }

            // When Is2010OrAbove is true, X and V are left out, so only Ctrl+C, Ctrl+A and Ctrl+Z
            // qualify.
            if (SolvaTraContext.Is2010OrAbove())
            {
                this.ctrlKeys = new HashSet<System.Windows.Forms.Keys>()
                                          {
                                              System.Windows.Forms.Keys.C, 
                                              System.Windows.Forms.Keys.A, 
                                              System.Windows.Forms.Keys.Z
                                          };
            }
            else
            {
                this.ctrlKeys = new HashSet<System.Windows.Forms.Keys>()
                                          {
                                              System.Windows.Forms.Keys.X, 
                                              System.Windows.Forms.Keys.C, 
                                              System.Windows.Forms.Keys.V, 
                                              System.Windows.Forms.Keys.A, 
                                              System.Windows.Forms.Keys.Z
                                          };
            }
        }
        
        public void Dispose()
        {
            Log.Info("Dispose...");
            this.hookApi.SafeDispose(true);
        }
        
        private void OnHookMessage(object source, HookEventArgs arg)
        {
            // Only HC_ACTION events (code 0) carry a keystroke to act on; other codes are ignored.
            if (arg.nCode == HcAction)
            {
                // For a keyboard hook, wParam holds the virtual-key code, so it maps directly to
                // Keys.
                var key = (System.Windows.Forms.Keys)(int)arg.wParam;

                bool validKey;
                // Either Control key being down selects the Ctrl set. For example, Ctrl+V when
                // Is2010OrAbove is true is not valid and is left alone.
                if (IsVirtualKeyPressed((int)System.Windows.Forms.Keys.LControlKey) || IsVirtualKeyPressed((int)System.Windows.Forms.Keys.RControlKey))
                {
                    validKey = this.ctrlKeys.Contains(key);
                }
                else
                {
                    validKey = this.navigationKeys.Contains(key);
                }

                var focusHandle = User32.GetFocus();
                // The search-box check runs for every key, including keys in neither set, and
                // takes precedence over the resend.
                if (this.HandleOutloookCustomSearchKey(focusHandle, key))
                {
                    return;
                }

                if (validKey)
                {
                    this.ProcessKeyboardHook(arg, key, focusHandle);
                }
            }
        }

        private bool HandleOutloookCustomSearchKey(IntPtr focusHandle, System.Windows.Forms.Keys key)
        {
            var winClassName = User32.GetClassName(focusHandle);
            // Focus must be a rich edit window whose parent has the NetUICtrlNotifySink class;
            // with Tab the method returns false, and the key then follows the normal path.
            if (winClassName.StartsWith("RICHEDIT60w", StringComparison.OrdinalIgnoreCase)
                || winClassName.Equals("RichEdit20w", StringComparison.OrdinalIgnoreCase))
            {
                var parent = User32.GetParent(focusHandle);
                var parentClassName = User32.GetClassName(parent);
                if (parentClassName.Equals("NetUICtrlNotifySink", StringComparison.OrdinalIgnoreCase))
                {
                    if (key != System.Windows.Forms.Keys.Tab)
                    {
                        Log.DebugFormat("Handle key press on outlook search textbox... [{0}]", key);
                        // The event is queued asynchronously with the active explorer handle, and
                        // the hook returns at once.
                        OutlookContext.Context.InvokeAsync(this, new OutlookSearchTextboxActivatedEventArgs(OutlookHelper.GetActiveExplorerHandle()));
                        return true;
                    }
                }
            }

            return false;
        }

        private void ProcessKeyboardHook(HookEventArgs arg, System.Windows.Forms.Keys key, IntPtr focusHandle)
        {
            // Example: an event at 0 ms is resent and starts the stopwatch; the next qualifying
            // event at 40 ms goes to the else branch, where it is cancelled and the stopwatch
            // stops; an event at 300 ms is then resent again. An event more than 1000 ms after a
            // resend also counts as new.
            if (!this.stopwatch.IsRunning || this.stopwatch.ElapsedMilliseconds > HookFixIntervalThreshold)
            {
                var c = System.Windows.Forms.Control.FromHandle(focusHandle);
                // Control.FromHandle gives null for windows that are not Windows Forms controls; a
                // null result or a control on a form leaves the event uncancelled.
                if (c != null && c.FindForm() == null)
                {
                    Log.DebugFormat("Handle keyboard key fix... [{0}]", key);

                    // Fix the original outlook window always consumes the keyboard event 
                    Win32Helper.SendKeyPressMessage(focusHandle, arg.wParam, arg.lParam, false, false);
                    Win32Helper.SendKeyCharMessage(focusHandle, arg.wParam, arg.lParam, false, false);

                    this.stopwatch = System.Diagnostics.Stopwatch.StartNew();
                    // Marks the event as cancelled once the key and char messages have been sent
                    // straight to the focused control.
                    arg.Cancel = true;
                    return;
                }
            }
            else
            {
                // Stopping the stopwatch makes the following qualifying event take the first
                // branch again.
                this.stopwatch.Stop();
                arg.Cancel = true;
            }
        }

        private static bool IsVirtualKeyPressed(int keycode)
        {
            return (User32.GetKeyState(keycode) & KeyPressedToggle) == KeyPressedToggle;
        }
    }
}
