/*
 * Subclasses one native text box and, on each WM_SETTEXT or WM_KEYUP it receives, reads the box's
 * window rectangle and gives the box keyboard focus.
 */
using System;
using System.Reflection;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Win32;

namespace EltaRel.Components.AutoComplete
{
    public class AutoCompleteLeecher
    {
        private readonly IntPtr _textBoxHandle;
        private readonly static ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private CustomSubclass _textBoxSubClass;

        public AutoCompleteLeecher(IntPtr textBoxHandle)
        {
            _textBoxHandle = textBoxHandle;
            _textBoxSubClass = new CustomSubclass("AutoComplete");
            _textBoxSubClass.OnCallWndProc += TextBoxWndProc;
            _textBoxSubClass.Handle = textBoxHandle;
        }

        /// <summary>
        /// 0x000C and 0x0101 are WM_SETTEXT and WM_KEYUP; every other message passes with handled
        /// untouched and zero returned.
        /// </summary>
        private IntPtr TextBoxWndProc(IntPtr hwnd, int umsg, IntPtr wparam, IntPtr lparam, IntPtr oldWindowProc, ref bool handled)
        {
            if (umsg == 0x000C || umsg == 0x0101)
            {
                Show();
                // Like the component's handler, this one leaves the message unhandled.
                handled = false;
            }

            return (IntPtr)0;
        }

        private void Show()
        {
            // Exceptions from the Win32 calls are caught and logged, so none escapes the window
            // procedure.
            try
            {
                Win32Helper.GetWindowRect(_textBoxHandle);

                User32.SetFocus(_textBoxHandle);
            }
            catch (Exception ex)
            {
                _log.Error("Error", ex);
            }
        }
    }
}
