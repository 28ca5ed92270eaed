/*
 * Shows a place's categories as check boxes fetched asynchronously from the current
 * ServiceProvider. Setting ContainerId cancels any earlier load, empties the panel and starts a
 * new load. Its callback moves back to the UI thread and drops results whose handle was cancelled
 * or that arrive after disposal. ShowCategories rebuilds the boxes and FitHeight sizes the control
 * to their wrapped lines. ServiceProvider must be set before ContainerId, because changing the
 * provider alone does not reload.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;

namespace CommonUI.Files
{
    /// <summary>
    /// The categories of the place set in ContainerId, loaded from the service provider, as check
    /// boxes in lines; Categories are the checked ones. The height follows the lines up to MaxLinesCount,
    /// fitted again when the width changes.
    /// </summary>
    [System.ComponentModel.DesignerCategory("")]
    public class CategoriesPanel : Control
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly FlowLayoutPanel _panel;
        private MinevioObjectId _containerId;
        private OperationHandle _loadHandle;
        /// <summary>
        /// Always at least 1, which the MaxLinesCount setter enforces.
        /// </summary>
        private int _maxLinesCount = 2;
        /// <summary>
        /// The last width a refit was scheduled for, so resizes that change only the height,
        /// including FitHeight's own, do not schedule another.
        /// </summary>
        private int _fittedWidth;

        public CategoriesPanel()
        {
            _panel = new FlowLayoutPanel { Dock = DockStyle.Fill, AutoScroll = true, WrapContents = true, BackColor = Color.Transparent };
            Controls.Add(_panel);
            Font = RenderUtils.Segoe8;
            Height = LineHeight;
        }

        public IMinevioServiceProvider ServiceProvider { get; set; }

        public MinevioCategory[] Categories
        {
            // Each box's Tag holds the MinevioCategory it was built from.
            get { return _panel.Controls.OfType<CheckBox>().Where(c => c.Checked).Select(c => (MinevioCategory)c.Tag).ToArray(); }
        }

        public int MaxLinesCount
        {
            get { return _maxLinesCount; }
            set
            {
                _maxLinesCount = Math.Max(1, value);
                FitHeight();
            }
        }

        public MinevioObjectId ContainerId
        {
            get { return _containerId; }
            set
            {
                _containerId = value;
                LoadCategories();
            }
        }

        private int LineHeight
        {
            // One line of check boxes: the font height plus 8 pixels scaled for DPI.
            get { return Font.Height + HiDpiUtils.ScaleValue(8); }
        }

        private void LoadCategories()
        {
            if (_loadHandle != null)
            {
                _loadHandle.Cancel();
            }
            // Cleared even when nothing will load, so a null container or provider leaves the
            // panel empty.
            ShowCategories(new MinevioCategory[0]);
            var provider = ServiceProvider;
            if (_containerId == null || provider == null)
            {
                return;
            }
            // Each load captures its own handle; the callback tests that handle, not _loadHandle,
            // so a load that was replaced ignores its late result.
            var handle = _loadHandle = new OperationHandle();
            provider.PlaceService.GetPlaceCategories(_containerId, handle, (categories, ex) =>
            {
                if (ex != null)
                {
                    _log.Warn("Failed to load categories of " + _containerId, ex);
                }
                // Results arrive off the UI thread and are applied through the control; a null
                // list shows as empty.
                this.InvokeActionAsync(() =>
                {
                    if (!handle.IsCanceled && !IsDisposed)
                    {
                        ShowCategories(categories ?? new MinevioCategory[0]);
                    }
                });
            });
        }

        private void ShowCategories(MinevioCategory[] categories)
        {
            _panel.SuspendLayout();
            // Copied to an array first, because disposing a child removes it from the collection
            // being enumerated.
            foreach (Control control in _panel.Controls.Cast<Control>().ToArray())
            {
                control.Dispose();
            }
            foreach (var category in categories)
            {
                // New boxes copy the current Enabled state, and OnEnabledChanged keeps them in
                // step afterwards.
                _panel.Controls.Add(new CheckBox { Text = category.Name, Tag = category, AutoSize = true, Font = Font, Enabled = Enabled });
            }
            _panel.ResumeLayout();
            FitHeight();
        }

        private void FitHeight()
        {
            // The lowest box bottom plus its margin, or one line when there are no boxes, capped
            // at MaxLinesCount lines. With LineHeight 21, a 2-line maximum and boxes reaching 60,
            // Height becomes 42 and the flow panel scrolls.
            var bottom = _panel.Controls.Cast<Control>().Select(c => c.Bottom + c.Margin.Bottom).DefaultIfEmpty(LineHeight).Max();
            Height = Math.Min(bottom, _maxLinesCount * LineHeight);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (_panel != null && IsHandleCreated && Width != _fittedWidth)
            {
                _fittedWidth = Width;
                // Deferred with BeginInvoke, so the bottoms are measured after the flow panel has
                // laid out for the new width.
                BeginInvoke(new MethodInvoker(FitHeight));
            }
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            foreach (Control control in _panel.Controls)
            {
                control.Enabled = Enabled;
            }
        }

        protected override void Dispose(bool disposing)
        {
            // A pending load is cancelled so its callback does not fill a disposed panel.
            if (disposing && _loadHandle != null)
            {
                _loadHandle.Cancel();
            }
            base.Dispose(disposing);
        }
    }
}
