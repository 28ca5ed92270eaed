/*
 * Shows indexing progress on a custom region control. It polls the indexing database once a second
 * on a Windows Forms timer and stores the latest progress, a short status label and a tooltip. The
 * owner calls OnPaint to draw the strip. While indexing is not finished, the base control is made
 * taller to fit a progress bar and label along the bottom, and the original height is restored
 * once indexing finishes or the object is disposed. A restart event sets a local Restart status,
 * and polled progress does not replace it until the database reports a run with a different guid.
 * The timer stops when indexing finishes and starts again after a restart.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.CustomRegions;
using SolvaTra.Outlook.Common.Strings;
using SolvaTra.Outlook.Components.Indexing.Db;
using SolvaTra.Outlook.Components.Indexing.Entities;

namespace EltaRel.Components.Search
{
    internal sealed class IndexingProgressHookControl : IDisposable
    {
        private readonly bool _drawStyle;
        private readonly Timer _updateIndexingProgressTimer;
        private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private readonly ExplorerCustomRegionControlBase _baseControl;
        private readonly Control _toolTipTargetControl;
        private readonly ToolTip _toolTip;
        /// <summary>
        /// Height of the base control at construction, used as the height when no strip is shown.
        /// </summary>
        private readonly int _baseHeight;
        private static readonly Font _indexingLabelFont = new Font("Microsoft Sans Serif", 7f, FontStyle.Regular);
        private static readonly Brush _progressLineBrush = new SolidBrush(Color.FromArgb(163, 189, 255));
        private readonly string _indexPercentagePrefix = OStrings.O_SuperSearch_Bar_Indexing_PercentagePrefix_Label;
        private string _littleString;
        private IndexingProgress _indexingProgress;

        public IndexingProgressHookControl(ExplorerCustomRegionControlBase baseControl, Control toolTipTargetControl, ToolTip toolTip, bool drawStyle)
        {
            _baseControl = baseControl;
            _drawStyle = drawStyle;
            _toolTipTargetControl = toolTipTargetControl;
            _toolTip = toolTip;
            _baseHeight = _baseControl.Height;
            _baseControl.Resize += OnBaseControlResize;

            _updateIndexingProgressTimer = new Timer();
            _updateIndexingProgressTimer.Tick += OnUpdateIndexingProgressTimerTick;
            _updateIndexingProgressTimer.Interval = 1000;
            _updateIndexingProgressTimer.Start();

            OutlookContext.Context.GetEventHolder<RestartIndexEventArgs>().Event += OnRestartIndexEvent;
        }

        /// <summary>
        /// Draws only while progress is known and not finished. The bar is 7 pixels tall and is as
        /// wide as the client width times the ratio. For example, a width of 200 and a ratio of
        /// 0.25 give a 50 pixel bar.
        /// </summary>
        public void OnPaint(PaintEventArgs e)
        {
            if (!e.ClipRectangle.IsEmpty && _indexingProgress != null &&
                _indexingProgress.Status != IndexingProgressStatus.Finished)
            {
                double progressWidth = (_toolTipTargetControl.ClientRectangle.Width*_indexingProgress.IndexingRatio);
                e.Graphics.FillRectangle(_progressLineBrush, 0, _toolTipTargetControl.ClientRectangle.Height - 7,
                                         (float) progressWidth,
                                         7);

                string indexingLabelString = _indexPercentagePrefix + _littleString;
                SizeF indexPercentSize = e.Graphics.MeasureString(indexingLabelString, _indexingLabelFont);

                // The label is right aligned 2 pixels above the bottom edge. Its colour and right
                // margin depend on the draw style.
                e.Graphics.DrawString(indexingLabelString, _indexingLabelFont,
                                      _drawStyle ? Brushes.Black : Brushes.White,
                                      _toolTipTargetControl.ClientRectangle.Width - indexPercentSize.Width -
                                      (_drawStyle ? 0.3f : 2),
                                      _toolTipTargetControl.ClientRectangle.Height - indexPercentSize.Height - 2);

                // A 2 pixel base line spans the clip width under the bar.
                e.Graphics.FillRectangle(Brushes.Gainsboro, 0, _toolTipTargetControl.ClientRectangle.Height - 2,
                                         e.ClipRectangle.Width, 2);
            }
        }

        /// <summary>
        /// Restores the original height and the region rectangle, so the strip's extra space is
        /// removed.
        /// </summary>
        public void Dispose()
        {
            _updateIndexingProgressTimer.Stop();
            _baseControl.Resize -= OnBaseControlResize;
            _baseControl.Height = _baseHeight;
            _baseControl.UpdateCustomRegionRectangle();
            OutlookContext.Context.GetEventHolder<RestartIndexEventArgs>().Event -= OnRestartIndexEvent;
        }

        private void OnUpdateIndexingProgressTimerTick(object sender, EventArgs e)
        {
            try
            {
                IndexingProgress indexingProgress = IndexingDBHandler.GetIndexingProgress();

                // A locally set Restart status is kept until the database reports a different
                // guid. Without this check, the next poll could show the old run's figures as if
                // no restart had happened.
                if (_indexingProgress == null || _indexingProgress.Status != IndexingProgressStatus.Restart ||
                    _indexingProgress.Guid != indexingProgress.Guid) _indexingProgress = indexingProgress;

                switch (_indexingProgress.Status)
                {
                    case IndexingProgressStatus.Restart:
                        _updateIndexingProgressTimer.Interval = 1000;
                        _toolTip.InitialDelay = 200;
                        _littleString = OStrings.O_SuperSearch_Bar_Indexing_Status_Restarting;
                        _toolTip.SetToolTip(_toolTipTargetControl, OStrings.O_SuperSearch_Bar_Indexing_ToolTip_Status_Restarting);
                        break;
                    case IndexingProgressStatus.CollectingData:
                        _updateIndexingProgressTimer.Interval = 1000;
                        _toolTip.InitialDelay = 200;
                        _littleString = OStrings.O_SuperSearch_Bar_Indexing_Status_CollectingData;
                        _toolTip.SetToolTip(_toolTipTargetControl, OStrings.O_SuperSearch_Bar_Indexing_ToolTip_Status_CollectingData);
                        break;
                    case IndexingProgressStatus.Indexing:

                        string remainingTimeString;
                        // A percentage of 0 shows the calculating text instead of a time estimate.
                        if (_indexingProgress.IndexingPercentage > 0)
                        {
                            // The estimate is padded by 10 percent. Anything under 60 seconds
                            // shows the less-than-a-minute text.
                            int remainingSeconds = (int) (_indexingProgress.EstimatedTimeLeft*1.1);
                            if (remainingSeconds < 60)
                                remainingTimeString = SolvaTra.Common.Strings.GStrings.G_DateTime_LessThenAMinute;
                            else
                            {
                                // Minutes are rounded up by one before being split into hours. For
                                // example, an estimate of 4000 seconds becomes 4400 seconds, which
                                // is 74 minutes, shown as 1 hour and 14 minutes.
                                int remainingMinutes = ((remainingSeconds/60) + 1);
                                int remainingHours = remainingMinutes/60;
                                remainingMinutes = remainingMinutes - (remainingHours*60);

                                if (remainingHours > 1)
                                    remainingTimeString = string.Format(
                                        OStrings.Indexing_RemainingHoursAndMinutes, remainingHours,
                                        remainingMinutes);
                                else if (remainingHours == 1)
                                    remainingTimeString = string.Format(OStrings.Indexing_RemainingHourAndMinutes,
                                                                        remainingMinutes);
                                else remainingTimeString = string.Format(OStrings.Indexing_RemainingMinutes, remainingMinutes);
                            }
                        }
                        else
                            remainingTimeString = OStrings.O_SuperSearch_Bar_Indexing_ToolTip_RemainingTime_Calculating;

                        TimeSpan currentTime = IdleWorkManager.GetCurrentIdleTime();
                        // The tooltip shows items per minute as 60 times the per-second rate, and
                        // the idle time as minutes and seconds, each with two digits.
                        string toolTip = string.Format(OStrings.O_SuperSearch_Bar_Indexing_ToopTip_Status_Info,
                                                       _indexingProgress.IndexingPercentage,
                                                       remainingTimeString,
                                                       (int) (60*_indexingProgress.ItemsPerSec), _indexingProgress.IndexedItems.ToString("N0"),
                                                       _indexingProgress.TotalItems.ToString("N0"),
                                                       currentTime.Minutes.ToString("00"),
                                                       currentTime.Seconds.ToString("00"));

                        _updateIndexingProgressTimer.Interval = 1000;
                        _toolTip.InitialDelay = 100;
                        _littleString = _indexingProgress.IndexingPercentage + "%";
                        _toolTip.SetToolTip(_toolTipTargetControl, toolTip);
                        break;
                    case IndexingProgressStatus.Finished:
                        // Polling stops once indexing has finished. Only a restart event starts
                        // the timer again.
                        _updateIndexingProgressTimer.Stop();
                        _toolTip.InitialDelay = 1500;
                        _littleString = OStrings.O_SuperSearch_Bar_Indexing_Status_Completed;
                        _toolTip.SetToolTip(_toolTipTargetControl, OStrings.O_SuperSearch_Bar_Indexing_ToolTip_Status_Completed);
                        break;
                }

                // Applied after every poll, so the strip appears or disappears with the status.
                // The control is then invalidated so the owner repaints it.
                SetControlHeight();
                _baseControl.Invalidate();
            }
            catch (Exception ex)
            {
                _log.Warn("Exception in update index progress timer tick", ex);
            }
        }

        /// <summary>
        /// Reapplies the required height whenever something else resizes the base control.
        /// </summary>
        private void OnBaseControlResize(object sender, EventArgs eventArgs)
        {
            SetControlHeight();
        }

        private void SetControlHeight()
        {
            // The strip adds 9 or 12 pixels depending on draw style, and the base height is used
            // while progress is unknown or finished.
            int newHeight = (_indexingProgress == null ||
                             _indexingProgress.Status == IndexingProgressStatus.Finished)
                                ? _baseHeight
                                : _baseHeight + (_drawStyle ? 9 : 12);

            // The height is set only when it differs. Setting it raises Resize again, and this
            // check ends that loop on the second call.
            if (_baseControl.Height != newHeight)
            {
                _baseControl.Height = newHeight;
                _baseControl.UpdateCustomRegionRectangle();
            }
        }

        /// <summary>
        /// Keeps the current guid, so the poll check can tell when the database has moved to a new
        /// run, and restarts polling in case it had stopped at Finished.
        /// </summary>
        private void OnRestartIndexEvent(object sender, RestartIndexEventArgs e)
        {
            string guidString = _indexingProgress.Guid;
            _indexingProgress = new IndexingProgress(IndexingProgressStatus.Restart);
            _indexingProgress.Guid = guidString;
            _updateIndexingProgressTimer.Start();
        }
    }
}
