/*
 * Keeps an ordered list of picked items drawn as chips, with a borderless text box placed after
 * the last chip. Text changes go through an ItemsSearchHandler: the derived class's Search starts
 * a lookup and reports back through SearchCompleted, which leads to ShowResults and the
 * AutoCompleteItemsDropDown. Several actions change the items: picking from the drop-down, Enter
 * or comma with text that CreateItemFromText accepts, Add, Remove, a click on a chip's cross, and
 * Backspace. All of them end in OnItemsChanged, which lays out the chips again, resizes the
 * control and raises ItemsChanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SolvaTra.Common.Logging;

namespace CommonUI.AutoComplete
{
    /// <summary>
    /// A box of picked items shown as chips (each with a remove cross) followed by a text box. Typing
    /// searches for items through Search and shows them in a drop-down; picking one adds it. Backspace in
    /// an empty text box removes the last item. The height follows the lines of chips up to MaxLinesCount.
    /// </summary>
    [System.ComponentModel.DesignerCategory("")]
    public abstract class ItemsTextBox<T> : Control where T : class
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly List<T> _items = new List<T>();
        /// <summary>
        /// Chip rectangles rebuilt by UpdateHeight, matching _items by index; paint and click stop
        /// at the shorter of the two lists.
        /// </summary>
        private readonly List<Rectangle> _chipBounds = new List<Rectangle>();
        private readonly TextBox _textBox;
        private readonly ItemsSearchHandler<T> _searchHandler;
        /// <summary>
        /// Created on demand in ShowResults and replaced once it is closed or disposed; null after
        /// CloseDropDown.
        /// </summary>
        private AutoCompleteItemsDropDown _dropDown;
        private string _infoText;
        private int _maxLinesCount = 3;

        protected ItemsTextBox()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw, true);
            BackColor = Color.White;
            // Runs before _textBox is assigned, which is why the Font setter checks it for null.
            Font = RenderUtils.Segoe9;
            _textBox = new TextBox { BorderStyle = BorderStyle.None, BackColor = Color.White };
            _textBox.TextChanged += OnTextBoxTextChanged;
            _textBox.KeyDown += OnTextBoxKeyDown;
            _textBox.GotFocus += (s, e) => OnTextBoxGotFocus();
            // Losing the focus can bring back the hint when the box is still empty.
            _textBox.LostFocus += (s, e) => UpdateInfoState();
            Controls.Add(_textBox);
            _searchHandler = new ItemsSearchHandler<T> { OnSearch = Search, OnSearchCompleted = ShowResults };
            // Sets the starting height for a single line.
            UpdateHeight();
        }

        public event Action ItemsChanged;

        public event KeyEventHandler TextboxKeyDown;

        public T[] Items
        {
            // Returns a copy, so changing the array leaves the control alone.
            get { return _items.ToArray(); }
        }

        /// <summary>
        /// Grey hint shown while there are no items and no text.
        /// </summary>
        public string InfoText
        {
            get { return _infoText; }
            set
            {
                _infoText = value;
                UpdateInfoState();
            }
        }

        public int MaxLinesCount
        {
            get { return _maxLinesCount; }
            set
            {
                // At least one line. Chips laid out past this many lines fall outside the
                // control's height; for example, five lines of chips with the default of 3 still
                // give a height of three lines.
                _maxLinesCount = Math.Max(1, value);
                PerformLayout();
            }
        }

        public override string Text
        {
            get { return _textBox.Text; }
            set { _textBox.Text = value; }
        }

        public override Font Font
        {
            get { return base.Font; }
            set
            {
                base.Font = value;
                if (_textBox != null)
                {
                    _textBox.Font = value;
                    PerformLayout();
                }
            }
        }

        public void Add(T item)
        {
            if (item == null)
            {
                return;
            }
            InsertItem(_items, item);
            // ItemsChanged is raised after every non-null Add, whatever InsertItem did with the
            // item.
            OnItemsChanged();
        }

        public void Remove(T item)
        {
            if (_items.Remove(item))
            {
                OnItemsChanged();
            }
        }

        public void ClearItems()
        {
            if (_items.Count > 0)
            {
                _items.Clear();
                OnItemsChanged();
            }
        }

        public void ClearText()
        {
            _textBox.Text = string.Empty;
            // Closed here too, because setting text that is already empty raises no TextChanged.
            CloseDropDown();
        }

        public new bool Focus()
        {
            // A hidden control cannot take the focus, and the text box is hidden while the hint
            // shows.
            _textBox.Visible = true;
            return _textBox.Focus();
        }

        private bool IsShowingInfoText
        {
            // While this is true, the text box is hidden and OnPaint draws the hint in its bounds.
            get { return _items.Count == 0 && _textBox.TextLength == 0 && !_textBox.Focused && !string.IsNullOrEmpty(_infoText); }
        }

        private void UpdateInfoState()
        {
            _textBox.Visible = !IsShowingInfoText;
            Invalidate();
        }

        /// <summary>
        /// Puts the picked item into the list; by default appended unless already there.
        /// </summary>
        protected virtual void InsertItem(List<T> items, T item)
        {
            if (!items.Contains(item))
            {
                items.Add(item);
            }
        }

        /// <summary>
        /// Starts the search for data.Query; the results go to SearchCompleted.
        /// </summary>
        protected abstract void Search(SearchData data);

        protected void SearchCompleted(SearchData data, T[] results)
        {
            _searchHandler.SearchCompleted(data, results);
        }

        /// <summary>
        /// The item made from typed text on Enter or comma, or null when typed text makes no item.
        /// </summary>
        protected virtual T CreateItemFromText(string text)
        {
            // Returning null leaves Enter and comma to the TextboxKeyDown subscribers.
            return null;
        }

        /// <summary>
        /// Called when the text box gets the focus with no text: may show suggestions through SearchCompleted.
        /// </summary>
        protected virtual void ShowSuggestionsForEmptyText()
        {
        }

        protected void StartSearch(string query)
        {
            _searchHandler.SearchItems(query);
        }

        protected virtual string GetItemText(T item)
        {
            return item.ToString();
        }

        private void OnItemsChanged()
        {
            UpdateInfoState();
            PerformLayout();
            Invalidate();
            if (ItemsChanged != null)
            {
                ItemsChanged();
            }
        }

        private void OnTextBoxGotFocus()
        {
            // Redraws without the hint now that the text box has the focus.
            Invalidate();
            if (_textBox.TextLength == 0)
            {
                ShowSuggestionsForEmptyText();
            }
        }

        private void OnTextBoxTextChanged(object sender, EventArgs e)
        {
            // Whitespace-only text closes the drop-down and starts no search.
            var text = _textBox.Text.Trim();
            if (text.Length == 0)
            {
                CloseDropDown();
                return;
            }
            StartSearch(text);
        }

        private void ShowResults(SearchData data, T[] results)
        {
            // Results for typed text are dropped when the text box no longer has the focus;
            // results for an empty query, the suggestions, are shown anyway.
            if (IsDisposed || (!_textBox.Focused && data.Query.Length > 0))
            {
                return;
            }
            // Nulls and already picked items are dropped; for example, results A, B and null with
            // A already picked show only B.
            var shown = (results ?? new T[0]).Where(r => r != null && !_items.Contains(r)).Cast<object>().ToArray();
            if (_dropDown == null || _dropDown.IsDisposed || _dropDown.IsPopupClosed)
            {
                _dropDown = new AutoCompleteItemsDropDown(OnItemPicked);
            }
            // With nothing to show, a typed query shows "No results" in the drop-down, while empty
            // suggestions close it.
            if (shown.Length == 0)
            {
                _dropDown.SetInfoText(data.Query.Length > 0 ? "No results" : string.Empty);
                if (data.Query.Length == 0)
                {
                    CloseDropDown();
                    return;
                }
            }
            else
            {
                _dropDown.SetItems(shown);
            }
            _dropDown.Show(this, 0, Height, Width);
        }

        private void OnItemPicked(object item)
        {
            // Clearing the text first closes the drop-down through TextChanged before the item is
            // added.
            _textBox.Text = string.Empty;
            Add((T)item);
            Focus();
        }

        private void CloseDropDown()
        {
            if (_dropDown != null && !_dropDown.IsDisposed)
            {
                _dropDown.ClosePopup();
            }
            // Reset every time, so the next results build a fresh drop-down.
            _dropDown = null;
        }

        private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            // An open drop-down gets the first chance at the key, and a key it takes goes no
            // further.
            if (_dropDown != null && !_dropDown.IsDisposed && _dropDown.HandleExternalKeyDown(e.KeyData))
            {
                e.Handled = e.SuppressKeyPress = true;
                return;
            }
            if (e.KeyCode == Keys.Back && _textBox.TextLength == 0 && _items.Count > 0)
            {
                Remove(_items[_items.Count - 1]);
                e.Handled = e.SuppressKeyPress = true;
                return;
            }
            if ((e.KeyCode == Keys.Enter || e.KeyCode == Keys.Oemcomma) && _textBox.TextLength > 0)
            {
                var item = CreateItemFromText(_textBox.Text.Trim());
                if (item != null)
                {
                    _textBox.Text = string.Empty;
                    Add(item);
                    // Handled and SuppressKeyPress keep the key from also reaching the text box,
                    // so a comma is not typed.
                    e.Handled = e.SuppressKeyPress = true;
                    return;
                }
            }
            // Keys not used above reach subscribers, including Enter or comma when
            // CreateItemFromText returned null.
            if (TextboxKeyDown != null)
            {
                TextboxKeyDown(this, e);
            }
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            UpdateHeight();
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            base.OnEnabledChanged(e);
            _textBox.Enabled = Enabled;
            Invalidate();
        }

        private int LineHeight
        {
            get { return Font.Height + HiDpiUtils.ScaleValue(6); }
        }

        /// <summary>
        /// Places the chips in lines and the text box after the last one (on a new line when less than 60 px are left).
        /// </summary>
        private void UpdateHeight()
        {
            if (_textBox == null)
            {
                return;
            }
            var gap = HiDpiUtils.ScaleValue(3);
            var lineHeight = LineHeight;
            var x = gap;
            var line = 0;
            _chipBounds.Clear();
            foreach (var item in _items)
            {
                var size = TextRenderer.MeasureText(GetItemText(item), Font, Size.Empty, TextFormatFlags.NoPadding | TextFormatFlags.NoPrefix);
                // Chip width is the text plus 20 scaled pixels for padding and the cross, capped
                // at the inner width so a long item still fits on one line.
                var width = Math.Min(size.Width + HiDpiUtils.ScaleValue(20), Math.Max(1, Width - 2 * gap));
                // A chip wraps only when it is not first on its line, so a chip as wide as the
                // line still gets a line of its own.
                if (x > gap && x + width > Width - gap)
                {
                    line++;
                    x = gap;
                }
                // Chips are one gap shorter than the line, which leaves the gap between lines.
                _chipBounds.Add(new Rectangle(x, line * lineHeight + gap, width, lineHeight - gap));
                x += width + gap;
            }
            if (x > gap && Width - x < HiDpiUtils.ScaleValue(60))
            {
                line++;
                x = gap;
            }
            // Centres the text box vertically within the chip part of its line.
            _textBox.Location = new Point(x, line * lineHeight + gap + (lineHeight - gap - _textBox.Height) / 2);
            _textBox.Width = Math.Max(1, Width - x - gap);
            var height = Math.Min(line + 1, _maxLinesCount) * lineHeight + gap;
            // Setting Height only when it changes stops the layout that a resize starts from
            // resizing again.
            if (Height != height)
            {
                Height = height;
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var g = e.Graphics;
            var crossWidth = HiDpiUtils.ScaleValue(14);
            for (var i = 0; i < _items.Count && i < _chipBounds.Count; i++)
            {
                var rect = _chipBounds[i];
                g.FillRectangle(RenderUtils.GetBrush(Color.FromArgb(226, 236, 250)), rect);
                g.DrawRectangle(RenderUtils.GetPen(Color.FromArgb(170, 190, 220)), rect);
                // The text leaves crossWidth on the right for the × drawn next.
                var textRect = new Rectangle(rect.Left + 3, rect.Top, rect.Width - crossWidth - 3, rect.Height);
                TextRenderer.DrawText(g, GetItemText(_items[i]), Font, textRect, RenderUtils.BlackColor,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
                TextRenderer.DrawText(g, "×", Font, new Rectangle(rect.Right - crossWidth, rect.Top, crossWidth, rect.Height), RenderUtils.LightBlackColor,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.HorizontalCenter | TextFormatFlags.SingleLine);
            }
            if (IsShowingInfoText)
            {
                TextRenderer.DrawText(g, _infoText, Font, _textBox.Bounds, SystemColors.GrayText,
                    TextFormatFlags.VerticalCenter | TextFormatFlags.SingleLine | TextFormatFlags.EndEllipsis | TextFormatFlags.NoPrefix);
            }
        }

        protected override void OnMouseClick(MouseEventArgs e)
        {
            base.OnMouseClick(e);
            var crossWidth = HiDpiUtils.ScaleValue(14);
            for (var i = 0; i < _chipBounds.Count && i < _items.Count; i++)
            {
                var rect = _chipBounds[i];
                // Only the cross area, the rightmost crossWidth pixels of a chip, removes it, and
                // only while the control is enabled; any other click focuses the text box.
                if (rect.Contains(e.Location) && e.X >= rect.Right - crossWidth && Enabled)
                {
                    Remove(_items[i]);
                    return;
                }
            }
            Focus();
        }

        protected void LogSearchError(Exception ex)
        {
            // Lets derived classes' search callbacks log failures.
            _log.Warn("Search for items failed", ex);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                CloseDropDown();
            }
            base.Dispose(disposing);
        }
    }
}
