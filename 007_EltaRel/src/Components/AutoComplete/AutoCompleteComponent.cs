/*
 * Watches Outlook inspector windows for the text box next to the "To" label and hooks it with an
 * AutoCompleteLeecher. It also searches for a popup window owned by the inspector. OnNewInspector
 * stores the inspector's window handle in _outlookWindowHandle and defers the text box lookup
 * through InvokeFormAsync with a delay argument of 400. TryFindPopup later compares popup owners
 * against that same handle. The subclass created in Initialize routes WM_SETTEXT and WM_KEYUP
 * messages to TextBoxWndProc, which starts the popup search, and _found stops that search from
 * repeating once it has succeeded.
 */
using System;
using System.Reflection;
using System.Windows.Forms;
using SolvaTra.Common;
using SolvaTra.Common.Context;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Win32;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Interop;

namespace EltaRel.Components.AutoComplete
{
    public class AutoCompleteComponent : ComponentBase
    {
        private CustomSubclass _txtToSubclass;
        private Control _suggestionForm;
        private IntPtr _outlookWindowHandle;
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// True while a search is running or after one has found the popup; it is reset to false
        /// only when a search fails, so a later message retries.
        /// </summary>
        private bool _found;
        private AutoCompleteLeecher _leecher;

        public override void Initialize()
        {
            _txtToSubclass = new CustomSubclass("AutoComplete");
            _txtToSubclass.OnCallWndProc += TextBoxWndProc;

            _suggestionForm = new Control
            {
                Size = new System.Drawing.Size(400, 400)
            };
        }

        public override string Name
        {
            get { return "AutoCompleteComponent"; }
        }

        private void OnNewInspector(IntPtr intPtr, IInspector inspector)
        {
            _suggestionForm.Show();
            _suggestionForm.Visible = false;

            //New Inspector
            _outlookWindowHandle = inspector.GetWindowHandleId();

            //Give it time to load
            OutlookContext.Context.InvokeFormAsync(delegate
            {
                // The lookup reads _outlookWindowHandle when the deferred delegate runs, so if a
                // newer inspector has been recorded by then, its handle is used; _leecher is
                // replaced only when a handle is found, and a zero result keeps the previous
                // leecher.
                IntPtr to = this.GetTextBoxMessageHandle(this._outlookWindowHandle, "To");
                if (to != IntPtr.Zero)
                {
                    _leecher = new AutoCompleteLeecher(to);
                }
            }, 400);
        }

        private IntPtr TextBoxWndProc(IntPtr hwnd, int umsg, IntPtr wparam, IntPtr lparam, IntPtr oldWindowProc, ref bool handled)
        {
            // 0x000C is WM_SETTEXT and 0x0101 is WM_KEYUP; for these and all other messages,
            // handled is left untouched and zero is returned.
            if (umsg == 0x000C || umsg == 0x0101)
            {
                ShowSuggestion(hwnd);
            }

            return (IntPtr)0;
        }

        private void ShowSuggestion(IntPtr hwnd)
        {
            //Show Suggestion window only once.
            if (_found)
                return;

            this.TryFindPopup();
        }

        private IntPtr TryFindPopup()
        {
            _found = true;

            var found = true;
            var dialogHandle = IntPtr.Zero;
            // Walks the top-level windows of class "Net UI Tool Window" one at a time: each
            // FindWindowEx call starts after the handle returned before it, and a zero result ends
            // the loop.
            while (found)
            {
                dialogHandle = User32.FindWindowEx(IntPtr.Zero, dialogHandle,
                    "Net UI Tool Window", null);
                if (dialogHandle != IntPtr.Zero)
                {
                    var potentialParent = User32.GetWindow(dialogHandle,
                                                           GetWindow_Cmd
                                                               .GW_OWNER);

                    // Only a window owned by this inspector counts; the first match returns with
                    // _found still true, so ShowSuggestion stops searching.
                    if ((IntPtr)potentialParent == this._outlookWindowHandle)
                    {
                        return dialogHandle;
                    }
                }
                else
                {
                    found = false;
                }
            }

            // No match was found, so clearing _found lets the next WM_SETTEXT or WM_KEYUP try
            // again.
            _found = false;

            return IntPtr.Zero;
        }

        private IntPtr GetTextBoxMessageHandle(IntPtr outlookWindowHandle, string caption)
        {
            try
            {
                var officeVersion = OutlookContext.Context.OfficeVersion;

                // Only Office versions 11, 12 and 14 are handled; any other version falls through
                // to IntPtr.Zero. The window whose text equals caption is found under the
                // AfxWndW\AfxWndW\#32770 path of the inspector, and GW_HWNDNEXT takes the next
                // sibling window after it.
                if (officeVersion == 14 || officeVersion == 12 || officeVersion == 11)
                    return
                        User32.GetWindow(
                            User32.FindWindowEx(
                                Win32Helper.FindChildWindowByPath(outlookWindowHandle, @"AfxWndW\AfxWndW\#32770"),
                                IntPtr.Zero, null, caption), GetWindow_Cmd.GW_HWNDNEXT);

            }
            catch (Exception ex)
            {
                // Any exception from the lookup is logged and ends as IntPtr.Zero, which
                // OnNewInspector treats as no text box found.
                _log.Error("Error", ex);
            }
            return IntPtr.Zero;
        }
    }
}
