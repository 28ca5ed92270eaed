/*
 * Paints a vertical line along the left edge of each explorer's reading pane by drawing straight
 * onto the explorer window on a 200 ms timer. ExplorerLinePainter keeps one PainterTask per
 * explorer handle in a dictionary, and every add, remove and dispose locks on that dictionary.
 * AddExplorer replaces any task already stored for the same handle. Each PainterTask owns a timer,
 * a pen in the theme's explorer line color and a cached Graphics for the explorer window. It
 * rebuilds that Graphics when the reading pane's height changes or after a drawing error.
 * IsFixRequired tells callers whether a region placement needs this painting at all.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using SolvaTra.Outlook.Common.CustomRegions.Entities;
using Office.Common;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Win32;


namespace SolvaTra.Outlook.Common.CustomRegions
{
    internal sealed class ExplorerLinePainter : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Maps each explorer window handle to its painter task; the dictionary is also the lock
        /// object, so add, remove and dispose never interleave.
        /// </summary>
        private readonly Dictionary<IntPtr, PainterTask> _explorerPainterTasks;

        /// <summary>
        /// Determines whether the specified custom region requires an explorer line fix.
        /// Fix is for Office 2010 with DWM + custom region + top/bottom reading pane orientation.
        /// Custom region is painted over the explorer line and the ContentControl isn't painted over the explorer.
        /// </summary>
        /// <param name="customRegion">The custom region.</param>
        /// <returns>
        ///   <c>true</c> if the specified custom region requires fix; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsFixRequired(CustomExplorerRegionLocation customRegion)
        {
            // True only when all three hold: Office version 14, Aero enabled, and the region is
            // TableView or TopTableView; any other location returns false even on version 14 with
            // Aero.
            return OutlookContext.Context.OfficeVersion == 14 && Win32Helper.IsAeroEnabled() &&
                   (customRegion == CustomExplorerRegionLocation.TableView ||
                    customRegion == CustomExplorerRegionLocation.TopTableView);
        }

        public ExplorerLinePainter()
        {
            _explorerPainterTasks = new Dictionary<IntPtr, PainterTask>();
        }

        /// <summary>
        /// Adds the explorer.
        /// </summary>
        /// <param name="explorerHandle">The explorer handle.</param>
        public void AddExplorer(IntPtr explorerHandle)
        {
            ArgChecker.AssertArgNotNull(explorerHandle, "explorerHandle");

            lock (_explorerPainterTasks)
            {
                if (_explorerPainterTasks.ContainsKey(explorerHandle))
                {
                    Log.Warn("Found existing explorer line painter, remove it before adding...");
                    // RemoveExplorer takes the same lock again, which a C# lock allows on the same
                    // thread; the old task's timer is disposed before the new task is stored under
                    // the handle.
                    RemoveExplorer(explorerHandle);
                }

                Log.DebugFormat("Add explorer line painter... [0x{0}]", explorerHandle.ToString("x"));
                _explorerPainterTasks.Add(explorerHandle, new PainterTask(explorerHandle));
            }
        }

        /// <summary>
        /// Removes the explorer.
        /// </summary>
        /// <param name="explorerHandle">The explorer handle.</param>
        public void RemoveExplorer(IntPtr explorerHandle)
        {
            ArgChecker.AssertArgNotNull(explorerHandle, "explorerHandle");

            lock (_explorerPainterTasks)
            {
                PainterTask task = _explorerPainterTasks.GetValue(explorerHandle);
                // When no task comes back for the handle, nothing is disposed or removed.
                if (task != null)
                {
                    Log.DebugFormat("Release reading pane detector... [0x{0}]", explorerHandle.ToString("x"));
                    // The task is disposed before its entry is removed, so its timer is stopped
                    // while it is still reachable from the map.
                    task.SafeDispose();
                    _explorerPainterTasks.Remove(explorerHandle);
                }
            }
        }

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            Log.Info("Dispose...");
            lock (_explorerPainterTasks)
            {
                // Every task is disposed under the lock, then the map is emptied.
                foreach (PainterTask task in _explorerPainterTasks.Values)
                {
                    task.SafeDispose();
                }

                _explorerPainterTasks.Clear();
            }
        }

        /// <summary>
        /// Painter task per explorer.
        /// </summary>
        private sealed class PainterTask : IDisposable
        {
            private readonly IntPtr _explorerHandle;

            private readonly ExplorerContext _explorerContext;

            private readonly Pen _aeroLinePen;

            /// <summary>
            /// A System.Windows.Forms timer, so ticks arrive through the message loop of the thread
            /// that created the task.
            /// </summary>
            private readonly Timer _timer;

            /// <summary>
            /// Parent window of the reading pane, looked up lazily on a tick while the pane is
            /// visible and cached once it is non-zero.
            /// </summary>
            private IntPtr _readingPaneHandle;

            private Graphics _graphics;

            /// <summary>
            /// Reading pane height seen on the last tick; it starts at 0, so the first measured
            /// height is recorded on the first draw.
            /// </summary>
            private int _lastPanelHeight;

            public PainterTask(IntPtr explorerHandle)
            {
                ArgChecker.AssertArgNotNull(explorerHandle, "explorerHandle");
                _explorerHandle = explorerHandle;
                _explorerContext = OutlookContext.Context.GetExplorerContext(explorerHandle);

                _aeroLinePen = new Pen(ThemeHelper.GetExplorerLineColor());

                _timer = new Timer();
                // At 200 ms the line is redrawn about five times a second while the reading pane
                // is visible.
                _timer.Interval = 200;
                _timer.Tick += OnTimer_Tick;
                _timer.Start();

            }

            public void Dispose()
            {
                Log.Info("Dispose single...");

                // The handler is detached before the timer, pen and Graphics are disposed, so a
                // pending tick does not draw with disposed objects.
                _timer.Tick -= OnTimer_Tick;
                _timer.SafeDispose();

                _aeroLinePen.SafeDispose();

                if (_graphics != null)
                {
                    _graphics.SafeDispose();
                    _graphics = null;
                }
            }

            private void OnTimer_Tick(object sender, EventArgs e)
            {
                try
                {
                    if (_explorerContext.ReadingPaneVisible)
                    {
                        if (_readingPaneHandle == IntPtr.Zero)
                        {
                            // If the lookup yields zero, the handle stays zero and the lookup is
                            // retried on the next tick.
                            _readingPaneHandle = User32.GetParent(CustomRegionLocationHelper.GetReadingPaneHandle(_explorerHandle));
                        }

                        if (_readingPaneHandle != IntPtr.Zero)
                        {
                            WindowPos pos = Win32Helper.GetWindowsPos(_readingPaneHandle);

                            // A height change, e.g. the pane going from 300 to 250, discards the
                            // cached Graphics so a new one is created from the explorer window
                            // below.
                            if (pos.cy != _lastPanelHeight)
                            {
                                Log.Debug("Re-create explorer line painter graphics object...");

                                if (_graphics != null)
                                {
                                    _graphics.SafeDispose();
                                    _graphics = null;
                                }
                                _lastPanelHeight = pos.cy;
                            }

                            if (_graphics == null)
                            {
                                _graphics = Graphics.FromHwnd(_explorerHandle);
                            }

                            // Draws one pixel left of the pane from its top to its bottom; for
                            // x=400, y=120, cy=300 the line runs from (399,120) to (399,420).
                            _graphics.DrawLine(_aeroLinePen, pos.x - 1, pos.y, pos.x - 1, pos.y + pos.cy);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Log.Warn("Exception in line painter", ex);

                    // After any failure the Graphics is dropped, so the next tick creates a new
                    // one instead of reusing it.
                    if (_graphics != null)
                    {
                        _graphics.SafeDispose();
                        _graphics = null;
                    }
                }
            }
        }
    }
}
