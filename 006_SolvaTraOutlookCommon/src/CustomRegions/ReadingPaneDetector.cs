/*
 * Tracks reading pane visibility for each explorer window and reports changes through
 * ExplorerReadingPaneVisibleChangedEventArgs. The outer class keeps one PaneDetectHandler per
 * explorer handle in a dictionary guarded by a lock on that dictionary; adding a handle that is
 * already present disposes the old handler first. Each handler polls on a timer until it finds the
 * reading pane window. It then stores the current visibility in the explorer context, subclasses
 * that window and stops polling. After that, child-activation and position messages on the pane
 * queue a recheck, which raises the event only when visibility differs from the stored value.
 */
namespace SolvaTra.Outlook.Common.CustomRegions
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using SolvaTra.Common.Context;
    using SolvaTra.Common.Logging;
    using SolvaTra.Common.Utilities;
    using SolvaTra.Common.Win32;
    using SolvaTra.Outlook.Common.Entities;
    using SolvaTra.Outlook.Common.Events;
    using SolvaTra.Outlook.Common.Interop;

    internal sealed class ReadingPaneDetector : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly Dictionary<IntPtr, PaneDetectHandler> detects;

        public ReadingPaneDetector()
        {
            this.detects = new Dictionary<IntPtr, PaneDetectHandler>();
        }

        public void AddExplorer(IntPtr explorerHandle, IExplorer explorer)
        {
            ArgChecker.AssertArgNotNull(explorerHandle, "explorerHandle");
            ArgChecker.AssertArgNotNull(explorer, "explorer");
            // RemoveExplorer takes the same lock again; a C# lock is reentrant on one thread, so
            // the nested call does not block.
            lock (this.detects)
            {
                if (this.detects.ContainsKey(explorerHandle))
                {
                    Log.Warn("Found existing reading pane detector, remove it before adding...");
                    this.RemoveExplorer(explorerHandle);
                }

                Log.DebugFormat("Add reading pane detector... [0x{0}]", explorerHandle.ToString("x"));
                this.detects.Add(explorerHandle, new PaneDetectHandler(explorerHandle, explorer));
            }
        }
        
        public void RemoveExplorer(IntPtr explorerHandle)
        {
            ArgChecker.AssertArgNotNull(explorerHandle, "explorerHandle");
            lock (this.detects)
            {
                // Only a stored handler is disposed and removed; an unknown handle causes no
                // change.
                var value = this.detects.GetValue(explorerHandle);
                if (value != null)
                {
                    Log.DebugFormat("Release reading pane detector... [0x{0}]", explorerHandle.ToString("x"));
                    value.SafeDispose(true);
                    this.detects.Remove(explorerHandle);
                }
            }
        }
        
        public void Dispose()
        {
            Log.Info("Dispose...");
            lock (this.detects)
            {
                // Handlers are disposed while still in the dictionary, which is cleared afterwards
                // instead of being changed during the loop.
                foreach (var detect in this.detects.Values)
                {
                    detect.SafeDispose(true);
                }

                this.detects.Clear();
            }
        }

        private sealed class PaneDetectHandler : IDisposable
        {
            /// <summary>
            /// Win32 message codes WM_CHILDACTIVATE and WM_WINDOWPOSCHANGED, watched on the
            /// subclassed pane window.
            /// </summary>
            private const int WmChildActivate = 0x22;

            private const int WmWindowPosChanged = 0x47;

            private readonly IntPtr explorerHandle;

            private readonly IExplorer explorer;

            private readonly CustomSubclass customSubclass;

            private readonly ExplorerContext context;

            private readonly Timer timer;

            /// <summary>
            /// Counts ticks since construction; it drives the retry interval, the warning points
            /// and the one-time step that assumes the pane is off.
            /// </summary>
            private int timerTick;

            public PaneDetectHandler(IntPtr explorerHandle, IExplorer explorer)
            {
                ArgChecker.AssertArgNotNull(explorerHandle, "explorerHandle");

                this.explorerHandle = explorerHandle;
                this.explorer = explorer;

                // Created with no window; OnTimerTick assigns the pane window once it has been
                // found.
                this.customSubclass = new CustomSubclass("ReadingPaneDetector");
                this.customSubclass.OnCallWndProc += this.OnCustomSubclassWndProc;

                this.context = OutlookContext.Context.GetExplorerContext(this.explorerHandle);

                this.timer = new Timer();
                // The first poll runs after 2 ms; OnTimerTick then sets the interval after each
                // miss.
                this.timer.Interval = 2;
                this.timer.Tick += this.OnTimerTick;
                this.timer.Start();
            }

            public void Dispose()
            {
                ReadingPaneDetector.Log.Info("Dispose single...");
                this.timer.SafeDispose(true);
                this.customSubclass.SafeDispose(true);
            }

            private void OnTimerTick(object sender, EventArgs e)
            {
                try
                {
                    this.timerTick++;
                    // When Is2010OrAbove is true, the parent of the located pane is used instead;
                    // if that parent is zero, the handle becomes zero and the retry branch below
                    // runs, which is why that check is not an else.
                    var readingPaneHandle = CustomRegionLocationHelper.GetReadingPaneHandle(this.explorerHandle);
                    if (readingPaneHandle != IntPtr.Zero)
                    {
                        if (SolvaTraContext.Is2010OrAbove())
                        {
                            readingPaneHandle = User32.GetParent(readingPaneHandle);
                        }

                        if (readingPaneHandle != IntPtr.Zero)
                        {
                            Log.InfoFormat("Init reading pane detector subclassing... [0x{0}]", readingPaneHandle.ToString("x"));
                            var visible = this.explorer.IsPaneVisible(OlPane.olPreview);
                            // Visibility is stored before the subclass is attached and the event
                            // is raised, so later messages compare against this value.
                            this.context.ReadingPaneVisible = visible;
                            this.customSubclass.Handle = readingPaneHandle;
                            // The timer is disposed from inside its own Tick, which ends polling
                            // for this handler.
                            this.timer.SafeDispose(true);
                            OutlookContext.Context.Invoke(this, new ExplorerReadingPaneVisibleChangedEventArgs(this.explorerHandle, visible));
                        }
                    }

                    if (readingPaneHandle == IntPtr.Zero)
                    {
                        if (this.timerTick == 50
                            || this.timerTick == 200
                            || this.timerTick == 1000)
                        {
                            Log.WarnFormat("Failed to subclass reading pane after [{0}] retries", this.timerTick);
                        }

                        // Backoff after each miss: ticks 1 to 49 wait 5 ms, 50 to 99 wait 50 ms,
                        // 100 to 199 wait 100 ms, and 200 onward wait 1000 ms; for example, tick
                        // 150 sets 100 ms.
                        this.timer.Interval = this.timerTick < 50
                                                  ? 5
                                                  : this.timerTick < 100
                                                        ? 50
                                                        : this.timerTick < 200
                                                              ? 100
                                                              : 1000;

                        // At tick 101 the pane is reported off once, but polling continues, so a
                        // pane found later is still subclassed and reported.
                        if (this.timerTick == 101)
                        {
                            Log.Warn("No reading pane is found after 100 attempts, assume off");
                            this.context.ReadingPaneVisible = false;
                            OutlookContext.Context.Invoke(this, new ExplorerReadingPaneVisibleChangedEventArgs(this.explorerHandle, false));
                        }
                    }
                }
                catch (Exception ex)
                {
                    ReadingPaneDetector.Log.Error("Exception in reaning pane subclass tick", ex);
                    // After an exception the next tick comes after 200 ms; a later miss sets the
                    // interval again from the backoff steps.
                    this.timer.Interval = 200;
                }
            }

            private IntPtr OnCustomSubclassWndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, IntPtr id, ref bool handled)
            {
                switch (msg)
                {
                    case WmChildActivate:
                        // Instead of querying Outlook inside the window procedure, each watched
                        // message queues OnTimer1Tick through InvokeFormAsync.
                        SolvaTraContext.Context.InvokeFormAsync(this.OnTimer1Tick, 100);
                        break;

                    case WmWindowPosChanged:
                        var windowsPosition = Win32Helper.ReadWindowPosFromPtr(lParam);
                        // A zero-by-zero size queues a check; a non-zero size queues one only
                        // while the pane is stored as hidden, so resizing a visible pane causes no
                        // check.
                        if (windowsPosition.cx == 0 && windowsPosition.cy == 0)
                        {
                            SolvaTraContext.Context.InvokeFormAsync(this.OnTimer1Tick, 100);
                        }
                        else if (!this.context.ReadingPaneVisible)
                        {
                            SolvaTraContext.Context.InvokeFormAsync(this.OnTimer1Tick, 100);
                        }

                        break;
                }
                
                // Returns zero and leaves handled unchanged for every message.
                return IntPtr.Zero;
            }

            private void OnTimer1Tick()
            {
                Log.DebugFormat("Check reading pane visibility... [0x{0}]", this.explorerHandle.ToString("x"));
                var readingPaneVisible = this.explorer.IsPaneVisible(OlPane.olPreview);
                // The event is raised only on a change, so several queued checks for one toggle
                // produce one event.
                if (readingPaneVisible != this.context.ReadingPaneVisible)
                {
                    // Do not use value above, Outlook need refresh internally 
                    this.context.ReadingPaneVisible = this.explorer.IsPaneVisible(OlPane.olPreview);
                    OutlookContext.Context.Invoke(this, new ExplorerReadingPaneVisibleChangedEventArgs(this.explorerHandle, this.context.ReadingPaneVisible));
                }
            }
        }
    }
}
