/*
 * Finds Outlook child windows by walking the Win32 window tree down from an inspector or explorer
 * handle. Windows are matched by class name, caption or control id through
 * Win32Helper.FindChildWindow. The layout searched depends on the host: Is2003, or OfficeVersion
 * 11 or 12, selects the older paths. When the first CustomRegionLocationHelper lookup returns
 * IntPtr.Zero, the methods return zero. Nested searches pass along whatever each inner search
 * returns.
 */
using System;
using System.Runtime.CompilerServices;
using SolvaTra.Common.Context;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Win32;
using SolvaTra.Outlook.Common.CustomRegions;

namespace SolvaTra.Outlook.Common
{
    public static class OutlookWin32Helper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IntPtr GetInspectorAttachmentsTextboxHandle(IntPtr inspectorHandle, bool isDraft)
        {
            ArgChecker.AssertArgNotNull(inspectorHandle, nameof(inspectorHandle));

            // The attachments box is searched among the children of the editor's parent window,
            // not under the editor itself.
            IntPtr editorHandle = CustomRegionLocationHelper.GetInspectorEditorHandle(inspectorHandle);
            if (editorHandle != IntPtr.Zero)
            {
                var emailBoxHandle = User32.GetParent(editorHandle);
                if (emailBoxHandle != IntPtr.Zero)
                {
                    IntPtr attachmentHandle;
                    // Drafts outside the 2003 host look for an AfxWndW control with one id.
                    // Everything else tries RichEdit20WPT first and then rctrl_renwnd32, each with
                    // its own id.
                    if (isDraft && !SolvaTraContext.Is2003())
                    {
                        attachmentHandle = Win32Helper.FindChildWindow(emailBoxHandle, null, "AfxWndW", 4623L);
                    }
                    else
                    {
                        attachmentHandle = Win32Helper.FindChildWindow(emailBoxHandle, null, "RichEdit20WPT", 4104L);

                        // This is the fallback for when no RichEdit20WPT child with that id
                        // exists.
                        if (attachmentHandle == IntPtr.Zero)
                            attachmentHandle = Win32Helper.FindChildWindow(emailBoxHandle, null, "rctrl_renwnd32",
                                4306L);
                    }

                    return attachmentHandle;
                }
            }

            return IntPtr.Zero;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IntPtr GetInspectorEditorHandle(IntPtr inspectorHandle)
        {
            ArgChecker.AssertArgNotNull(inspectorHandle, nameof(inspectorHandle));

            IntPtr documentContainerHandle = CustomRegionLocationHelper.GetInspectorEditorHandle(inspectorHandle);
            if (documentContainerHandle != IntPtr.Zero)
            {
                // Each branch is a two-level search: the inner match becomes the parent for the
                // outer search. The 2003 host goes AfxWndW → Internet Explorer_Server, and other
                // hosts go _WwB → _WwG.
                if (SolvaTraContext.Is2003())
                {
                    return
                        Win32Helper.FindChildWindow(
                            Win32Helper.FindChildWindow(documentContainerHandle, string.Empty, "AfxWndW"),
                            string.Empty, "Internet Explorer_Server");
                }
                return Win32Helper.FindChildWindow(
                    Win32Helper.FindChildWindow(documentContainerHandle, string.Empty, "_WwB"), string.Empty, "_WwG");
            }

            // This branch runs only when the container lookup failed, so it returns IntPtr.Zero.
            return documentContainerHandle;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IntPtr GetExplorerInlineResponseEditorHandle(IntPtr explorerHandle)
        {
            ArgChecker.AssertArgNotNull(explorerHandle, nameof(explorerHandle));

            IntPtr readingPaneHandle = CustomRegionLocationHelper.GetReadingPaneHandle(explorerHandle);
            if (readingPaneHandle != IntPtr.Zero)
            {
                // #32770 is the standard Win32 dialog class. The response editor sits inside such
                // a dialog under the reading pane.
                IntPtr responseContainer = Win32Helper.FindChildWindow(readingPaneHandle, null, "#32770");

                // If the first dialog is hidden, the search moves one level down under AfxWndW. If
                // that dialog is hidden too, it repeats the search with the extra FindChildWindow
                // arguments.
                if (!User32.IsWindowVisible(responseContainer))
                {
                    readingPaneHandle = Win32Helper.FindChildWindow(readingPaneHandle, null, "AfxWndW");
                    responseContainer = Win32Helper.FindChildWindow(readingPaneHandle, null, "#32770");
                    if (!User32.IsWindowVisible(responseContainer))
                        responseContainer = Win32Helper.FindChildWindow(readingPaneHandle, null, "#32770", 0L, false, 1);
                }

                // Walks AfxWndA → _WwB → _WwG from whichever container was chosen above.
                return
                    Win32Helper.FindChildWindow(
                        Win32Helper.FindChildWindow(Win32Helper.FindChildWindow(responseContainer, null, "AfxWndA"),
                            string.Empty, "_WwB"),
                        string.Empty, "_WwG");
            }

            // Reached only when the reading pane was not found, so this returns IntPtr.Zero.
            return readingPaneHandle;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IntPtr GetFolderBar(IntPtr explorerHandle)
        {
            // This reads the version from the base context, while GetTableView reads it through
            // OutlookContext.Context, which casts.
            switch (SolvaTraContext.Context.OfficeVersion)
            {
                case 11:
                case 12:
                {
                    // For versions 11 and 12 the bar sits two levels down, rctrl_renwnd32 →
                    // AfxWndW, and is matched by its "FolderBar" caption. Other versions search
                    // straight from the explorer handle.
                    var explorerContainerHandle = User32.FindWindowEx(explorerHandle, IntPtr.Zero, "rctrl_renwnd32", null);

                    var AfxWndW = User32.FindWindowEx(explorerContainerHandle, IntPtr.Zero, "AfxWndW", null);
                    return Win32Helper.FindChildWindow(AfxWndW, "FolderBar", null); // bar view
                }

                default:
                {
                    return Win32Helper.FindChildWindow(explorerHandle, "FolderBar", null);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IntPtr GetTableView(IntPtr explorerHandle)
        {
            switch (OutlookContext.Context.OfficeVersion)
            {
                case 11:
                case 12:
                {
                    var explorerContainerHandle = User32.FindWindowEx(explorerHandle, IntPtr.Zero, "rctrl_renwnd32", null);

                    var AfxWndW = User32.FindWindowEx(explorerContainerHandle, IntPtr.Zero, "AfxWndW", null);
                    return Win32Helper.FindChildWindow(AfxWndW, "Table View", null); // table view
                }

                default:
                {
                    // Later versions try the search with the extra arguments first and fall back
                    // to the plain caption search if that finds nothing.
                    var tableView = Win32Helper.FindChildWindow(explorerHandle, "Table View", null, 0, false, 1);
                    if (tableView == IntPtr.Zero)
                        tableView = Win32Helper.FindChildWindow(explorerHandle, "Table View", null);
                    return tableView;
                }
            }
        }
    }
}
