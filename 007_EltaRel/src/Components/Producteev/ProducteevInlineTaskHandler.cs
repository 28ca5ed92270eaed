/*
 * Tracks one WindowInlineTaskHandler per Outlook window handle, so that an inline-task popup
 * request can be routed to the window it came from. A handler is created when an inspector opens
 * on a mail item, or, on Outlook 2013 and later, when an explorer shows an inline mail response.
 * The matching close event removes the handler from the map and disposes it. Dispose detaches the
 * same event set that the constructor attached and releases every handler still tracked.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using SolvaTra.Common;
using SolvaTra.Common.Context;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common.Interop;
using OutlookContext = SolvaTra.Outlook.Common.OutlookContext;

namespace EltaRel.Components.Producteev
{
    internal sealed class ProducteevInlineTaskHandler : IDisposable
    {
        #region Fields

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Keyed by the window handle passed with each Outlook event, so the open and close events
        /// for one window resolve to the same entry.
        /// </summary>
        private readonly Dictionary<IntPtr, WindowInlineTaskHandler> _handlers;

        #endregion

        #region Constructor

        public ProducteevInlineTaskHandler()
        {
            OutlookContext.Context.OutlookEvents.NewInspector += OnNewInspector;
            OutlookContext.Context.OutlookEvents.InspectorClose += OnInspectorClose;
            // Inline responses inside the explorer exist only from Outlook 2013 on, so their
            // events are wired only there; Dispose repeats the same check so that detaching
            // matches attaching.
            if (SolvaTraContext.Is2013OrAbove())
            {
                OutlookContext.Context.OutlookEvents.ExplorerInlineResponse += OnExplorerInlineResponse;
                OutlookContext.Context.OutlookEvents.ExplorerInlineResponseClose += OnExplorerInlineResponseClose;
            }
            _handlers = new Dictionary<IntPtr, WindowInlineTaskHandler>();
        }

        #endregion

        #region Methods

        public void Dispose()
        {
            OutlookContext.Context.OutlookEvents.NewInspector -= OnNewInspector;
            OutlookContext.Context.OutlookEvents.InspectorClose -= OnInspectorClose;
            if (SolvaTraContext.Is2013OrAbove())
            {
                OutlookContext.Context.OutlookEvents.ExplorerInlineResponse -= OnExplorerInlineResponse;
                OutlookContext.Context.OutlookEvents.ExplorerInlineResponseClose -= OnExplorerInlineResponseClose;
            }
            // Windows that never raised a close event are still tracked here, so they are released
            // with SafeDispose(false) instead of the close path's true.
            foreach (var handler in _handlers.Values)
                handler.SafeDispose(false);
            _handlers.Clear();
        }

        public void ShowInlineTaskPopup(IntPtr outlookWindowHandle)
        {
            WindowInlineTaskHandler ht;
            // An unknown handle, such as a window whose current item was not a mail item, only
            // logs a warning.
            if (_handlers.TryGetValue(outlookWindowHandle, out ht))
                ht.ShowInlineTaskPopup();
            else
                _log.WarnFormat("Could not find inspector inline tasks handler for window handle 0x{0:x}", outlookWindowHandle);
        }

        #endregion

        #region Event handlers

        private void OnNewInspector(IntPtr windowHandle, IInspector inspector)
        {
            using (var releaser = ComReleaser.Create(inspector.CurrentItem))
            {
                var mailItem = releaser.ComObject as IMailItem;
                // Items that are not mail items get no handler, so later lookups for this window
                // find nothing.
                if (releaser.HasComObject && mailItem != null)
                {
                    var handler = new WindowInlineTaskHandler(windowHandle, inspector);
                    // Dictionary.Add throws if this handle is already tracked, for example if a
                    // second open event arrives before a close.
                    _handlers.Add(windowHandle, handler);
                }
            }
        }

        private void OnExplorerInlineResponse(IntPtr windowHandle, IExplorer explorer, dynamic draftItem)
        {
            // ActiveInlineResponse is read through dynamic late binding, and the item is wrapped
            // in ComReleaser for the duration of the type check.
            using (var releaser = ComReleaser.Create(((dynamic)explorer).ActiveInlineResponse))
            {
                var mailItem = releaser.ComObject as IMailItem;
                if (releaser.HasComObject && mailItem != null)
                {
                    var handler = new WindowInlineTaskHandler(windowHandle, explorer);
                    _handlers.Add(windowHandle, handler);
                }
            }
        }

        private void OnInspectorClose(IntPtr windowHandle, IInspector inspector)
        {
            WindowInlineTaskHandler ht;
            if (_handlers.TryGetValue(windowHandle, out ht))
            {
                // The entry is removed before disposal, so a later lookup for this handle never
                // reaches a disposed handler.
                _handlers.Remove(windowHandle);
                ht.SafeDispose(true);
            }
        }

        private void OnExplorerInlineResponseClose(IntPtr windowHandle, IExplorer explorer)
        {
            WindowInlineTaskHandler ht;
            if (_handlers.TryGetValue(windowHandle, out ht))
            {
                _handlers.Remove(windowHandle);
                ht.SafeDispose(true);
            }
        }

        #endregion
    }
}
