/*
 * Connects to an Outlook application COM object's event connection point and forwards each event
 * to an IOutlookEventsInvoker. The constructor finds the connection point by the static interface
 * id and calls Advise with this sink, keeping the returned cookie. Dispose uses that cookie to
 * call Unadvise and then releases the connection point. Errors while connecting or disconnecting
 * are logged, not thrown.
 */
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
    public sealed class OutlookApplicationEventsSink : IApplicationEvents, IDisposable
    {
        private static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Not readonly because FindConnectionPoint takes the id by ref.
        /// </summary>
        private static Guid applicationIcon = new Guid("0006302C-0000-0000-C000-000000000046");
        private readonly IOutlookEventsInvoker outlookEventsHandler;
        private readonly IConnectionPoint adviseIcon;
        /// <summary>
        /// Zero means not connected or already disconnected; Dispose only calls Unadvise when it is
        /// non-zero.
        /// </summary>
        private int connectionCookie;

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal OutlookApplicationEventsSink(IApplication application, IOutlookEventsInvoker outlookEventsHandler)
        {
            ArgChecker.AssertArgNotNull(application, "application");
            ArgChecker.AssertArgNotNull(outlookEventsHandler, "outlookEvents");

            this.outlookEventsHandler = outlookEventsHandler;

            // If the lookup or Advise fails, the error is logged and the sink is still built with
            // a zero cookie, so it receives no events.
            try
            {
                log.Debug("Connect to application events...");

                (application as IConnectionPointContainer).FindConnectionPoint(ref applicationIcon, out this.adviseIcon);
                if(adviseIcon != null)
                {
                    this.adviseIcon.Advise(this, out this.connectionCookie);
                    log.Debug("Application events connection successful.");
                }
                else
                {
                    log.Error("Failed to get connection point for application events");
                }
            }
            catch(Exception x)
            {
                log.Error("Exception in application events connect", x);
            }
        }

        /// <summary>
        /// Fires immediately before the Microsoft Outlook application quits.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Quit()
        {
            this.outlookEventsHandler.InvokeOutlookEvent(OutlookEventsEnum.Quit);

            // Returns 0 to the COM caller after the invoker has run.
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FolderContextMenuDisplay(object commandBar, object folder)
        {
            // Both COM arguments are released when the block exits, so the invoker must not keep
            // them after its call returns.
            using(ComReleaser.Create(commandBar))
            using(ComReleaser.Create(folder))
            {
                this.outlookEventsHandler.InvokeOutlookEvent(OutlookEventsEnum.FolderContextMenuDisplay, commandBar, folder);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ItemContextMenuDisplay(object commandBar, object selection)
        {
            using(ComReleaser.Create(commandBar))
            using(ComReleaser.Create(selection))
            {
                this.outlookEventsHandler.InvokeOutlookEvent(OutlookEventsEnum.ItemContextMenuDisplay, commandBar, selection);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            try
            {
                log.Info("Dispose...");

                if(this.connectionCookie != 0 && this.adviseIcon != null)
                {
                    log.Debug("Unadvise outlook application events sink...");
                    this.adviseIcon.Unadvise(this.connectionCookie);
                }
            }
            catch(Exception x)
            {
                log.Error("Exception in dispose", x);
            }
            finally
            {
                // Reset in finally, so a failed Unadvise is not attempted again on a later
                // Dispose.
                this.connectionCookie = 0;
            }

            // Outside the try, so the connection point is released even when Unadvise threw.
            ComReleaser.Release(this.adviseIcon);

            GC.SuppressFinalize(this);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        ~OutlookApplicationEventsSink()
        {
            // The finalizer runs the same cleanup, so the sink is also disconnected when Dispose
            // was never called.
            Dispose();
        }
    }
}
