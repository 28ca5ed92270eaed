using System;
using SolvaTra.Common.Context;
using SolvaTra.Common.Win32;

namespace SolvaTra.Outlook.Common.CustomRegions
{
    /// <summary>
    /// Helper class to get location of Outlook styled areas
    /// </summary>
    internal static class CustomRegionLocationHelper
    {
        /// <summary>
        /// Get search pane handle
        /// </summary>
        /// <param name="explorerHandle">Explorer handle</param>
        public static IntPtr GetSearchPaneHandle(IntPtr explorerHandle)
        {
            IntPtr handle;
            switch (OutlookContext.Context.OfficeVersion)
            {
                // 2003
                case 11:
                    // Version 11 nests FolderBar under rctrl_renwnd32\AfxWndW, so it must be found
                    // from there.
                    handle = Win32Helper.FindChildWindow(Win32Helper.FindChildWindowByPath(explorerHandle, "rctrl_renwnd32\\AfxWndW"), "FolderBar");
                    break;
                // 2007
                case 12:
                    // Version 12 adds a further NUIDocumentWindow level under FolderBar; each
                    // nested lookup receives the previous result, which may be zero when a level
                    // is missing.
                    handle = Win32Helper.FindChildWindow(Win32Helper.FindChildWindow(Win32Helper.FindChildWindowByPath(explorerHandle, "rctrl_renwnd32\\AfxWndW"), "FolderBar"), "NUIDocumentWindow");
                    break;
                // 2010 / 2013
                default:
                    // Later versions place FolderBar directly under the explorer.
                    handle = Win32Helper.FindChildWindow(Win32Helper.FindChildWindow(explorerHandle, "FolderBar"), "NUIDocumentWindow");
                    break;
            }

            return handle;
        }


        /// <summary>
        /// Get reading pane handle
        /// </summary>
        /// <param name="explorerHandle">Explorer handle</param>
        public static IntPtr GetReadingPaneHandle(IntPtr explorerHandle)
        {
            IntPtr handle;
            switch (OutlookContext.Context.OfficeVersion)
            {
                // 2003
                case 11:
                    // Attachment is not reading pane
                    handle = Win32Helper.FindChildWindowByPath(explorerHandle, "rctrl_renwnd32\\rctrl_renwnd32\\AfxWndW");
                    if (handle != IntPtr.Zero)
                    {
                        handle = User32.GetParent(handle);
                        // A parent with zero size is treated as hidden and reported as not found
                        // (zero).
                        if (Win32Helper.EmptySize(handle))
                        {
                            handle = IntPtr.Zero;
                        }
                    }
                    break;
                // 2007
                case 12:
                    // Attachment is not reading pane
                    handle = Win32Helper.FindChildWindowByPath(explorerHandle, "rctrl_renwnd32\\rctrl_renwnd32\\AfxWndW");
                    if (handle != IntPtr.Zero)
                    {
                        handle = User32.GetParent(handle);
                        if (Win32Helper.EmptySize(handle))
                        {
                            handle = IntPtr.Zero;
                        }
                    }
                    break;
                // 2010 / 2013
                default:
                    // For Outlook 2013, sometimes reading pane is attached to other window, use either
                    // one of them.
                    if (Win32Helper.Is64BitProcess())
                    {
                        handle = Win32Helper.FindChildWindowByPath(explorerHandle, "rctrl_renwnd32\\AfxWndW\\AfxWndW");
                        if (handle != IntPtr.Zero)
                        {
                            handle = User32.GetParent(handle);
                        }
                        else
                        {
                            // 2010
                            handle = Win32Helper.FindChildWindowByPath(explorerHandle, "rctrl_renwnd32\\AfxWndW");
                        }
                    }
                    else
                    {
                        handle = Win32Helper.FindChildWindowByPath(explorerHandle, "rctrl_renwnd32\\AfxWndW");
                    }
                    break;
            }

            return handle;
        }


        /// <summary>
        /// Find Outlook 2003 table view handle (without toolbar)
        /// </summary>
        /// <param name="explorerHandle">Explorer Handle</param>
        public static IntPtr GetTableViewHandle(IntPtr explorerHandle)
        {
            IntPtr handle;
            Int32 version = OutlookContext.Context.OfficeVersion;

            switch (version)
            {
                // Outlook 2003
                case 11:
                    // We are not going to get SUPERGRID unless we go deeper
                    // FastTab has rctrl_renwnd32\**rctrl_renwnd32\OutlookGrid\SUPERGRID**
                    // Workaround thou, the class name is "AfxWndW" and window text is the same as class "SUPERGRID"
                    IntPtr testhandle1 = Win32Helper.FindChildWindow(explorerHandle, null, "rctrl_renwnd32");
                    // Both lookups pass class null and match on window text, because the SUPERGRID
                    // window's class is AfxWndW and only its text identifies it.
                    testhandle1 = Win32Helper.FindChildWindow(testhandle1, null, "AfxWndW");
                    handle = Win32Helper.FindChildWindow(testhandle1, null, "SUPERGRID");
                    if (handle == IntPtr.Zero)
                    {
                        // Try normal route. Though this could be the same as SUPERGRID if current folder type is table view
                        // (Contacts folder, for example)
                        handle = Win32Helper.FindChildWindow(testhandle1, null, "rctrl_renwnd32");
                    }
                    break;
                // Outlook 2007
                case 12:
                    // Same as Outlook 2003, only here it is actually rctrl_renwnd32\**AfxWndW\OutlookGrid\SUPERGRID**
                    IntPtr testhandle2 = Win32Helper.FindChildWindow(explorerHandle, null, "rctrl_renwnd32");
                    testhandle2 = Win32Helper.FindChildWindow(testhandle2, null, "AfxWndW");
                    handle = Win32Helper.FindChildWindow(testhandle2, null, "SUPERGRID");
                    if (handle == IntPtr.Zero)
                    {
                        // Try normal route. Though this could be the same as SUPERGRID if current folder type is table view
                        // (Contacts folder, for example)
                        handle = Win32Helper.FindChildWindow(testhandle2, null, "rctrl_renwnd32");
                    }
                    break;
                // Outlook 2010 we need to find SUPERGRID directly
                case 14:
                    // Outlook 2010 has no way to go through chidren, Get SUPERGRID directly
                    handle = Win32Helper.FindChildWindow(explorerHandle, null, "SUPERGRID", 0x1260, false);
                    break;
                // Outlook 2013, we need to find OutlookGrid directly. For somereason this window's class has number 4704
                default:
                    // Get "OutlookGrid" directly, flag 0x1260 (4704) used to differentiate it
                    handle = Win32Helper.FindChildWindow(explorerHandle, null, "OutlookGrid", 0x1260, false);
                    break;
            }

            return handle;
        }

        /// <summary>
        /// Get Dock Right handle
        /// </summary>
        /// <param name="explorerHandle">Explorer Handle</param>
        public static IntPtr GetDockRightHandle(IntPtr explorerHandle)
        {
            // Version 2003 has no MsoDockRight command bar dock, so the first rctrl_renwnd32 child
            // is used instead.
            if (SolvaTraContext.Is2003())
            {
                return Win32Helper.FindChildWindow(explorerHandle, null, "rctrl_renwnd32");
            }
            return Win32Helper.FindChildWindow(explorerHandle, "MsoDockRight", "MsoCommandBarDock");
        }

        /// <summary>
        /// Get Inspector editor handle (the white area?)
        /// </summary>
        /// <param name="inspectorHandle">Inspector handle</param>
        public static IntPtr GetInspectorEditorHandle(IntPtr inspectorHandle)
        {
            IntPtr handle;

            if (OutlookContext.Context.OfficeVersion == 11)
            {
                // On version 11 the same chain is followed one level at a time by window text,
                // without the leading AfxWndW level used by later versions.
                handle = Win32Helper.FindChildWindow(Win32Helper.FindChildWindow(Win32Helper.FindChildWindow(inspectorHandle, null, "AfxWndW"), null, "#32770"), null, "AfxWndA");
            }
            else
            {
                handle = Win32Helper.FindChildWindowByPath(inspectorHandle, "AfxWndW\\AfxWndW\\#32770\\AfxWndA");
            }
            return handle;
        }

        /// <summary>
        /// Get Inspector content handle (the area where ribbon header / separator and editor resides)
        /// </summary>
        /// <param name="inspectorHandle">Inspector handle</param>
        public static IntPtr GetInspectorContentHandle(IntPtr inspectorHandle)
        {
            IntPtr handle;

            if (OutlookContext.Context.OfficeVersion == 11)
            {
                handle = Win32Helper.FindChildWindow(inspectorHandle, null, "AfxWndW");
            }
            else
            {
                // Direct FindWindowEx searches immediate children only, by class name.
                handle = User32.FindWindowEx(inspectorHandle, IntPtr.Zero, "AfxWndW", null);
            }

            return handle;
        }
    }
}
