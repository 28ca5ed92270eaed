using System;
using System.Collections.Generic;
using System.Reflection;

using SolvaTra.Common;
using SolvaTra.Common.Context;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Win32;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Interop;
using SolvaTra.Outlook.Common.Mapi;

namespace EltaRel.Components.Events
{
    /// <summary>
    /// Subclasses each explorer window so that closing the last one raises OutlookClosingEventArgs,
    /// which other parts can cancel.
    /// </summary>
    internal sealed class PreventCloseHandler : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        private readonly Dictionary<IntPtr, CustomSubclass> _explorersSubclass = new Dictionary<IntPtr, CustomSubclass>();

        public PreventCloseHandler()
        {
            OutlookContext.Context.OutlookEvents.NewExplorer += OnNewExplorer;
            OutlookContext.Context.OutlookEvents.ExplorerClose += OnExplorerClose;
        }

        public void Dispose()
        {
            // Each handler is detached before its subclass is disposed, so no message arrives on a
            // handler that is half torn down.
            foreach (CustomSubclass customSubclass in _explorersSubclass.Values)
            {
                customSubclass.OnCallWndProc -= OnCallWndProc;
                customSubclass.SafeDispose(true);
            }

            OutlookContext.Context.OutlookEvents.NewExplorer -= OnNewExplorer;
            OutlookContext.Context.OutlookEvents.ExplorerClose -= OnExplorerClose;
        }

        #region Outlook Events

        /// <summary>
        /// New explorer event handler.
        /// </summary>
        /// <param name="explorerHandle">The HWND of the explorer.</param>
        /// <param name="explorer">The explorer object.</param>
        private void OnNewExplorer(IntPtr explorerHandle, IExplorer explorer)
        {
            _log.DebugFormat("Add explorer subclass for close handler... [0x{0}]", explorerHandle.ToString("x"));

            var customSubclass = new CustomSubclass("PreventClose", explorerHandle);
            customSubclass.OnCallWndProc += OnCallWndProc;
            // Add throws if the same handle is reported twice without a close in between.
            _explorersSubclass.Add(explorerHandle, customSubclass);
        }

        /// <summary>
        /// Explorer close event handler.
        /// </summary>
        /// <param name="explorerHandle">The HWND of the explorer.</param>
        /// <param name="explorer">The explorer object.</param>
        private void OnExplorerClose(IntPtr explorerHandle, IExplorer explorer)
        {
            // A missing handle yields null and is ignored.
            var customSubclass = _explorersSubclass.GetValue(explorerHandle);
            if (customSubclass != null)
            {
                _log.DebugFormat("Remove explorer subclass from close handler... [0x{0}]", explorerHandle.ToString("x"));
                _explorersSubclass.Remove(explorerHandle);
                customSubclass.OnCallWndProc -= OnCallWndProc;
                customSubclass.SafeDispose(true);
            }
        }

        /// <summary>
        /// Call window procedure event handler.
        /// </summary>
        /// <param name="hwnd">The hwnd.</param>
        /// <param name="uMsg">The u MSG.</param>
        /// <param name="wParam">The w param.</param>
        /// <param name="lParam">The l param.</param>
        /// <param name="oldWindowProc">The old window proc.</param>
        /// <param name="handled">if set to <c>true</c> the message is handled.</param>
        /// <returns>
        /// The function returns a value based on the processing of the
        /// message. This is left to the discretion of the code calling the function.
        /// Usually it is better to let the default window procedure call this
        /// value.
        /// </returns>
        private IntPtr OnCallWndProc(IntPtr hwnd, int uMsg, IntPtr wParam, IntPtr lParam, IntPtr oldWindowProc, ref bool handled)
        {
            const int WM_CLOSE = 0x0010;

            if (uMsg == WM_CLOSE)
            {
                // Only the last remaining explorer's close can end the client, so closing other
                // explorers is never intercepted.
                if (_explorersSubclass.Count == 1)
                {
                    var ea = new OutlookClosingEventArgs();
                    SolvaTraContext.Context.Invoke(this, ea);

                    if (ea.Cancel)
                    {
                        _log.Info("Outlook close canceled");
                        // Marking the message as handled swallows WM_CLOSE and keeps the window
                        // open. The zero return value applies only in that case.
                        handled = true;
                    }
                    else
                    {
                        _log.Info("Outlook close proceed");
                        // 2003 needs harder work
                        if (SolvaTraContext.Is2003())
                        {
                            Outlook2003QuitHack();
                        }
                    }
                }
            }

            return IntPtr.Zero;
        }

        #endregion

        /// <summary>
        /// A hack needed to quit Outlook 2003. A forced quit must be called, if there
        /// is an open inspector the request is refused.
        /// </summary>
        private static void Outlook2003QuitHack()
        {
            using (var inspectors = ComReleaser.Create(OutlookContext.Context.HostApplication.Inspectors))
            {
                // The Outlook collection is 1-based.
                for (int i = 1; i <= inspectors.ComObject.Count; i++)
                {
                    using (var inspector = ComReleaser.Create(inspectors.ComObject[i]))
                    {
                        if (OutlookHelper.IsInspectorInEditMode(inspector.ComObject))
                        {
                            _log.Info("Found inspector in edit mode, don't use force quit.");
                            // An inspector in edit mode blocks the forced quit, so the normal
                            // close is left to handle it.
                            return;
                        }
                    }
                }
            }

            OutlookContext.Context.OutlookEvents.ForceQuitEvent();
        }
    }
}
