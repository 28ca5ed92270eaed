using SolvaTra.Common;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common.Interop;
using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;

namespace SolvaTra.Outlook.Common.OutlookEvents
{
    /// <summary>
    /// Implements Outlook events using COM.
    /// </summary>
    [ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public sealed class ExplorerEventsSink : IExplorerEvents, IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private readonly IntPtr explorerHandle;
        private readonly IExplorer explorer;
        private readonly IOutlookEventsInvoker outlookEventsHandler;
        private readonly Action<IntPtr, IExplorer> onExplorerClose;
        private readonly IConnectionPoint adviseIcon;
        private int connectionCookie;
        /// <summary>
        /// Interface ID of the explorer event source interface to look up on the explorer. It is
        /// not readonly because FindConnectionPoint takes it by ref.
        /// </summary>
        private static Guid explorerIcon = new Guid("0006300F-0000-0000-C000-000000000046");

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal ExplorerEventsSink(IntPtr explorerHandle, IExplorer explorer, IOutlookEventsInvoker outlookEventsHandler,
            Action<IntPtr, IExplorer> onExplorerClose)
        {
            ArgChecker.AssertArgNotNull(explorer, "explorer");
            ArgChecker.AssertArgNotNull(outlookEventsHandler, "outlookEvents");
            ArgChecker.AssertArgNotNull(onExplorerClose, "onExplorerClose");

            this.explorerHandle = explorerHandle;
            this.explorer = explorer;
            this.outlookEventsHandler = outlookEventsHandler;
            this.onExplorerClose = onExplorerClose;

            // Connection failures are logged and swallowed, so the sink is still built even with
            // no subscription. In that case connectionCookie stays 0, and Dispose treats 0 as
            // nothing to unadvise.
            try
            {
                log.Debug("Connect to explorer events...");

                (explorer as IConnectionPointContainer).FindConnectionPoint(ref explorerIcon, out this.adviseIcon);
                if(this.adviseIcon != null)
                {
                    // Advise hands this object to the COM source as the sink. Events then arrive
                    // on this instance until Unadvise is called with the returned cookie.
                    this.adviseIcon.Advise(this, out this.connectionCookie);
                    log.Debug("Explorer events connection successful.");
                }
                else
                {
                    log.Error("Failed to get connection point for explorer events");
                }
            }
            catch(Exception x)
            {
                log.Error("Exception in explorer events connect", x);
            }
        }

        /// <summary>
        /// Fires when an Explorer object is started or activated.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Activate()
        {
            this.outlookEventsHandler.InvokeOutlookEvent(OutlookEventsEnum.ExplorerActivate, explorerHandle, explorer);
        }

        /// <summary>
        /// Fires when an Explorer object changes to display a different folder.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FolderSwitch()
        {
            this.outlookEventsHandler.InvokeOutlookEvent(OutlookEventsEnum.ExplorerFolderSwitch, explorerHandle, explorer);
        }

        /// <summary>
        /// Fires before an Explorer object switches to the selected folder.
        /// </summary>
        /// <param name="newFolder">Represents the selected folder.</param>
        /// <param name="cancel">Set to true in event handler to cancel the folder change.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeforeFolderSwitch(object newFolder, ref bool cancel)
        {
            // The folder wrapper is released as soon as the dispatcher returns, so handlers must
            // not keep the reference after the call.
            using(ComReleaser.Create(newFolder))
            {
                this.outlookEventsHandler.InvokeOutlookEvent(OutlookEventsEnum.ExplorerBeforeFolderSwitch,
                    explorerHandle, explorer, newFolder);
            }
        }

        /// <summary>
        /// Fires when the current view for an Explorer object is changed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ViewSwitch()
        {
            this.outlookEventsHandler.InvokeOutlookEvent(OutlookEventsEnum.ExplorerViewSwitch, explorerHandle, explorer);
        }

        /// <summary>
        /// Fires immediately before Outlook applies a new view to the Explorer.
        /// </summary>
        /// <param name="newView">The View object selected in the Current View list.</param>
        /// <param name="cancel">Set to true in event handler to cancel the view change.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeforeViewSwitch(string newView, ref bool cancel)
        {
            this.outlookEventsHandler.InvokeOutlookEvent(OutlookEventsEnum.ExplorerBeforeViewSwitch,
                explorerHandle, explorer, newView);
        }

        /// <summary>
        /// Fires when the selection in the explorer changes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SelectionChange()
        {
            this.outlookEventsHandler.InvokeOutlookEvent(OutlookEventsEnum.ExplorerSelectionChange,
                explorerHandle, explorer);
        }

        /// <summary>
        /// Fires when an Explorer is about to be closed.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Close()
        {
            // Close goes to the owner's callback rather than the dispatcher, so the owner can drop
            // its record for this explorer handle.
            this.onExplorerClose(this.explorerHandle, this.explorer);
        }

        /// <summary>
        /// Occurs when an item is copied.
        /// </summary>
        /// <param name="cancel">Set to true in event handler to cancel the event.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeforeItemCopy(ref bool cancel)
        {
            this.outlookEventsHandler.InvokeOutlookEvent(OutlookEventsEnum.ExplorerBeforeItemCopy,
                explorerHandle, explorer);
        }

        /// <summary>
        /// Occurs when an item is cut.
        /// </summary>
        /// <param name="cancel">Set to true in event handler to cancel the event.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeforeItemCut(ref bool cancel)
        {
            this.outlookEventsHandler.InvokeOutlookEvent(OutlookEventsEnum.ExplorerBeforeItemCut,
                explorerHandle, explorer);
        }

        /// <summary>
        /// Occurs directly prior to pasting the contents of the clipboard into an Explorer object.
        /// </summary>
        /// <param name="clipboardContent">Return or set the Clipboard content.</param>
        /// <param name="target">Represents the destination of the cut or copied items.</param>
        /// <param name="cancel">Set to true in event handler to cancel the event.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void BeforeItemPaste(ref object clipboardContent, IMAPIFolder target, ref bool cancel)
        {
            // A string clipboard value is not a COM object, so no releaser is made for it. A using
            // over null is allowed in C# and simply disposes nothing.
            using((clipboardContent is string) ? null : ComReleaser.Create(clipboardContent))
            using(ComReleaser.Create(target))
            {
                this.outlookEventsHandler.InvokeOutlookEvent(OutlookEventsEnum.ExplorerBeforeItemPaste,
                    explorerHandle, explorer, clipboardContent, target);
            }
        }

        /// <summary>
        /// Fires immediately prior before displaying the inspector which allows the user 
        /// to send an inline response.
        /// </summary>
        /// <param name="item">Represents the inline response.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InlineResponse(object item)
        {
            // The inline response item is released after dispatch, so handlers must finish with it
            // inside the call.
            using(ComReleaser.Create(item))
            {
                this.outlookEventsHandler.InvokeOutlookEvent(OutlookEventsEnum.ExplorerInlineResponse,
                    explorerHandle, explorer, item);
            }
        }

        /// <summary>
        /// Fires when an item has been sent or discarded by the user.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void InlineResponseClose()
        {
            this.outlookEventsHandler.InvokeOutlookEvent(OutlookEventsEnum.ExplorerInlineResponseClose,
                explorerHandle, explorer);
        }

        /// <summary>
        /// Explicit disposal passes true so that finalization is suppressed afterwards.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// The finalizer passes false because the object is already being finalized.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        ~ExplorerEventsSink()
        {
            Dispose(false);
        }

        /// <summary>
        /// suppressFinalize is true only on the explicit Dispose path.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Dispose(bool suppressFinalize)
        {
            try
            {
                log.Info("Dispose...");

                // A cookie of 0 means Advise never succeeded or the sink was already unadvised.
                // Either way, Unadvise is skipped.
                if(this.connectionCookie != 0 && this.adviseIcon != null)
                {
                    log.Debug("Unadvise outlook explorer events sink...");
                    this.adviseIcon.Unadvise(this.connectionCookie);
                }
            }
            catch(Exception x)
            {
                log.Error("Exception in dispose", x);
            }
            finally
            {
                // The cookie is cleared even if Unadvise throws, so a later Dispose or the
                // finalizer does not unadvise again.
                this.connectionCookie = 0;
            }

            ComReleaser.Release(this.adviseIcon);

            // Suppression runs only after explicit disposal, so a disposed sink is not finalized
            // later.
            if(suppressFinalize)
                GC.SuppressFinalize(this);
        }
    }
}
