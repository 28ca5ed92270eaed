/*
 * Draws a scrollable list of equal-height rows and tracks a selected index and the first visible
 * row. SetItems replaces the rows, selects the first one and sizes the control to fit. SelectUp
 * and SelectDown move the selection within bounds and scroll it into view, and the mouse selects
 * the row under the pointer. The wheel scrolls one row per notch direction, and a click raises
 * ItemClicked with that row's item.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CommonUI.AutoComplete
{
    /// <summary>
    /// A list of items (task service objects by name, others by ToString) with a selected row that follows the mouse and the
    /// arrow keys; its height follows the items up to MaximumSize.
    /// </summary>
    [System.ComponentModel.DesignerCategory("")]
    public class AutoCompleteDropDownItemsView : Control
    {
        private object[] _items = new object[0];
        /// <summary>
        /// -1 means no selection; SelectedItem then returns null.
        /// </summary>
        private int _selectedIndex = -1;
        /// <summary>
        /// Index of the item drawn in the top row.
        /// </summary>
        private int _scrollTop;

        public AutoCompleteDropDownItemsView()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = Color.White;
            Font = RenderUtils.Segoe9;
        }

        public event Action<object> ItemClicked;

        public object SelectedItem
        {
            get { return _selectedIndex >= 0 && _selectedIndex < _items.Length ? _items[_selectedIndex] : null; }
        }

        public int SelectedIndex
        {
            get { return _selectedIndex; }
        }

        public int ItemHeight
        {
            get { return Font.Height + HiDpiUtils.ScaleValue(6); }
        }

        public void SetItems(object[] items)
        {
            _items = items ?? new object[0];
            _selectedIndex = _items.Length > 0 ? 0 : -1;
            _scrollTop = 0;
            // Example: 8 items of height 21 with MaximumSize.Height 100 give a height of 100, so
            // about four rows show. A zero maximum means no cap, and no items give a height of 0.
            var height = _items.Length * ItemHeight;
            if (MaximumSize.Height > 0)
            {
                height = Math.Min(height, MaximumSize.Height);
            }
            Height = height;
            Invalidate();
        }

        public void SelectUp()
        {
            Select(_selectedIndex - 1);
        }

        public void SelectDown()
        {
            Select(_selectedIndex + 1);
        }

        private void Select(int index)
        {
            if (_items.Length == 0)
            {
                return;
            }
            // Clamped to the list, so SelectUp on the first row stays there.
            _selectedIndex = Math.Max(0, Math.Min(_items.Length - 1, index));
            var visibleRows = Math.Max(1, Height / ItemHeight);
            if (_selectedIndex < _scrollTop)
            {
                _scrollTop = _selectedIndex;
            }
            else if (_selectedIndex >= _scrollTop + visibleRows)
            {
                // Example: with four visible rows and _scrollTop 0, selecting index 4 sets
                // _scrollTop to 1, so that row becomes the last one shown.
                _scrollTop = _selectedIndex - visibleRows + 1;
            }
            Invalidate();
        }

        private int IndexAt(Point point)
        {
            var index = _scrollTop + point.Y / ItemHeight;
            // Points below the last item give -1; a row that is only partly visible still counts.
            return point.Y >= 0 && index < _items.Length ? index : -1;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            var index = IndexAt(e.Location);
            if (index >= 0 && index != _selectedIndex)
            {
                _selectedIndex = index;
                Invalidate();
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            var visibleRows = Math.Max(1, Height / ItemHeight);
            // The sign of Delta moves the top one row, upward for a positive delta. When the items
            // fit, as with 3 items in 4 rows, the upper bound is -1 and the outer Max keeps the
            // top at 0.
            _scrollTop = Math.Max(0, Math.Min(_items.Length - visibleRows, _scrollTop - Math.Sign(e.Delta)));
            Invalidate();
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            var index = IndexAt(e.Location);
            if (index >= 0 && ItemClicked != null)
            {
                ItemClicked(_items[index]);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var height = ItemHeight;
            for (var i = _scrollTop; i < _items.Length; i++)
            {
                var rect = new Rectangle(0, (i - _scrollTop) * height, Width, height);
                // Drawing stops at the first row that starts below the control, so a partly
                // visible last row is still drawn.
                if (rect.Top > Height)
                {
                    break;
                }
                if (i == _selectedIndex)
                {
                    e.Graphics.FillRectangle(RenderUtils.GetBrush(RenderUtils.PaleBlueColor), rect);
                }
                rect.Inflate(-HiDpiUtils.ScaleValue(4), 0);
                // Items that cast to the base type on this line show their Name; others show their
                // string form, and null gives empty text.
                var named = _items[i] as SolvaTra.Common.Objects.Producteev.ProducteevObjectBase;
                TextRenderer.DrawText(e.Graphics, named != null ? named.Name : Convert.ToString(_items[i]), Font, rect, RenderUtils.BlackColor,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);
            }
        }
    }
}
