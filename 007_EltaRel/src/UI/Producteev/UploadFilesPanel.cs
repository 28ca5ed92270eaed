/*
 * Lists upload rows in a vertical scrolling panel capped at 150 scaled pixels high. AddItem builds
 * a row from a file path's name and length, and a row removes itself from the list when its remove
 * link is clicked. Layout stacks rows 40 scaled pixels tall at full width and sizes the panel and
 * its scroll area to their total height. The background draws a separator line between
 * neighbouring rows.
 */
using System; using System.Collections.Generic; using System.Drawing; using System.IO; using System.Windows.Forms; using CommonUI; using CommonUI.LightUi; using CommonUI.Misc; using SolvaTra.Common.Interfaces; using SolvaTra.Common.Utilities;

namespace EltaRel.UI.Producteev {
    public sealed class UploadFilesPanel : ScrollableVerticalControl {
        private readonly List<UploadFileItem> _items = new List<UploadFileItem>();
        public UploadFilesPanel() {
            MaximumSize = HiDpiUtils.ScaleValue(new Size(0, 150));
            BackColor = Color.White;
            DoubleBuffered = true;
        }
        public int FilesCount {
            get { return _items.Count; }
        }
        public IEnumerable<UploadFileItem> Files {
            get { return _items; }
        }
        public UploadFileItem AddItem(IOperationHandle operationHandle, string filename) {
            // FileInfo.Length is read immediately, so the file must exist when it is added.
            var fileInfo = new FileInfo(filename);
            var newFileItem = new UploadFileItem(this, operationHandle, fileInfo.Name, fileInfo.Length);
            _items.Add(newFileItem);
            PerformLayout();
            Invalidate();
            newFileItem.RemoveClick += OnItemRemovedClick;
            return newFileItem;
        }
        protected override void OnLayout(LayoutEventArgs levent) {
            // A second pass runs when the first one toggled the scroll bar, because that changes
            // the width GetWidth returns.
            if (DoLayout())
                DoLayout();
            PerformScrollerLayout();
        }
        protected override void OnPaintBackground(PaintEventArgs pevent) {
            base.OnPaintBackground(pevent);
            // The counter skips the line after the last row, so three rows get two separators.
            var count = 1;
            foreach (var item in _items)
                if (count++ < _items.Count)
                    pevent.Graphics.DrawLine(RenderUtils.BorderPen, 0, item.BottomDeepScroll - 1, Width - 1, item.BottomDeepScroll - 1);
        }
        private bool DoLayout() {
            var currentTop = 0;
            foreach (var item in _items) {
                var control = item;
                control.Top = currentTop;
                control.Left = 0;
                control.Width = GetWidth();
                control.Height = HiDpiUtils.ScaleValue(40);
                control.PerformLayout();
                currentTop = control.Bottom;
            }
            // The panel height follows its content within MaximumSize, and the scroll client
            // height covers any overflow.
            Height = currentTop;
            return SetScrollClientHeight(currentTop);
        }
        private bool SetScrollClientHeight(int scrollClientHeight) {
            var previousScrollVisibility = ScrollVisible;
            ScrollClientHeight = scrollClientHeight;
            // Returns true only when setting the height flipped the scroll bar's visibility.
            return previousScrollVisibility != ScrollVisible;
        }
        /// <summary>
        /// Removes the row from the list and disposes it, which also detaches its progress
        /// listener, then restacks the remaining rows.
        /// </summary>
        private void OnItemRemovedClick(UploadFileItem control) {
            _items.Remove(control);
            control.SafeDispose();
            PerformLayout();
            Invalidate();
        }
    }
}
