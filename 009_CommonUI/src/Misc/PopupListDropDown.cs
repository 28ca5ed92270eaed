/*
 * A popup form holding an owner-drawn ListBox of ListItem options, or a message label in their
 * place. SetOptions fills the option list and the ListBox together and sizes the popup to the
 * widest option and the row count. ShowMessage swaps the ListBox for the label and sizes the popup
 * to the text. The selection follows the mouse, and a click or Enter goes through SelectOption,
 * which closes the popup before passing the index and value to the callback. Both sizing paths go
 * through LimitSize, so MaximumSize caps them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace CommonUI.Misc
{
    /// <summary>
    /// A popup list of options; clicking one (or Enter on it) calls onSelected(index, value) and closes.
    /// ShowMessage shows a line of text instead of the options. The height follows the options up to MaximumSize.
    /// </summary>
    [System.ComponentModel.DesignerCategory("")]
    public class PopupListDropDown<T> : PopupForm
    {
        private readonly Action<int, T> _onSelected;
        private readonly ListBox _list;
        private readonly Label _message;
        /// <summary>
        /// Kept in the same order as the ListBox items, so a ListBox index is also an index into
        /// this list.
        /// </summary>
        private readonly List<ListItem<T>> _options = new List<ListItem<T>>();

        public PopupListDropDown(Action<int, T> onSelected)
            : this(onSelected, RenderUtils.Segoe9, HiDpiUtils.ScaleValue(22))
        {
        }

        protected PopupListDropDown(Action<int, T> onSelected, Font font, int itemHeight)
        {
            _onSelected = onSelected;
            Font = font;
            Padding = new Padding(1);
            _list = new ListBox
            {
                Dock = DockStyle.Fill,
                BorderStyle = BorderStyle.None,
                DrawMode = DrawMode.OwnerDrawFixed,
                ItemHeight = itemHeight,
                IntegralHeight = false,
                Font = font
            };
            _list.DrawItem += OnDrawItem;
            _list.MouseClick += OnListMouseClick;
            _list.KeyDown += OnListKeyDown;
            _list.MouseMove += OnListMouseMove;
            _message = new Label { Dock = DockStyle.Fill, Visible = false, Font = font, ForeColor = RenderUtils.LightBlackColor, TextAlign = ContentAlignment.MiddleLeft, Padding = new Padding(4) };
            Controls.Add(_list);
            Controls.Add(_message);
        }

        public IList<ListItem<T>> Options
        {
            // A read-only view, so the options change only through SetOptions.
            get { return _options.AsReadOnly(); }
        }

        public bool ShowIcons { get; set; }

        public void SetOptions(IList<T> options)
        {
            // Each value gets its ToString as text, and a null value gets empty text.
            SetOptions(options.Select(o => new ListItem<T>(o != null ? o.ToString() : string.Empty, o)).ToList());
        }

        public void SetOptions(IList<ListItem<T>> options)
        {
            _options.Clear();
            _options.AddRange(options);
            _list.Items.Clear();
            foreach (var option in _options)
            {
                _list.Items.Add(option);
            }
            // Brings the list back in place of the message label in case ShowMessage ran before.
            _message.Visible = false;
            _list.Visible = true;
            FitSize();
        }

        public void ShowMessage(string message)
        {
            _message.Text = message;
            _message.Visible = true;
            _list.Visible = false;
            var size = TextRenderer.MeasureText(message ?? string.Empty, Font);
            // Keeps the current width unless the text needs more, with 12 pixels added around the
            // text; the height follows the text alone.
            ClientSize = LimitSize(new Size(Math.Max(ClientSize.Width, size.Width + 12), size.Height + 12));
        }

        /// <summary>
        /// Picks the option as a click on it would.
        /// </summary>
        public void SelectOption(int index)
        {
            // An index of -1, as from a click below the last row, is ignored.
            if (index < 0 || index >= _options.Count)
            {
                return;
            }
            // The value is read before ClosePopup, and the callback runs only after the popup has
            // closed.
            var value = _options[index].Value;
            ClosePopup();
            if (_onSelected != null)
            {
                _onSelected(index, value);
            }
        }

        private void FitSize()
        {
            // The width starts at 120 scaled. Each option needs its text width plus 16, plus its
            // image width and 4 more when it has an image.
            var width = HiDpiUtils.ScaleValue(120);
            foreach (var option in _options)
            {
                var textWidth = TextRenderer.MeasureText(option.ToString(), Font).Width + HiDpiUtils.ScaleValue(16);
                if (option.HasImage)
                {
                    textWidth += option.Image.Width + HiDpiUtils.ScaleValue(4);
                }
                width = Math.Max(width, textWidth);
            }
            // Example: 3 options with rows of 22 and a padding of 1 give 3 times 22 plus 2 = 68;
            // with no options the height still fits one row.
            var height = Math.Max(1, _options.Count) * _list.ItemHeight + Padding.Vertical;
            // The scroll bar width is always reserved, so the text keeps clear of a scroll bar
            // when MaximumSize cuts the height.
            ClientSize = LimitSize(new Size(width + Padding.Horizontal + SystemInformation.VerticalScrollBarWidth, height));
        }

        private Size LimitSize(Size size)
        {
            // A zero MaximumSize dimension leaves that dimension uncapped.
            if (MaximumSize.Width > 0)
            {
                size.Width = Math.Min(size.Width, MaximumSize.Width);
            }
            if (MaximumSize.Height > 0)
            {
                size.Height = Math.Min(size.Height, MaximumSize.Height);
            }
            return size;
        }

        private void OnDrawItem(object sender, DrawItemEventArgs e)
        {
            if (e.Index < 0 || e.Index >= _options.Count)
            {
                return;
            }
            var selected = (e.State & DrawItemState.Selected) != 0;
            // The selected row, which follows the mouse, is filled pale blue and the others white.
            e.Graphics.FillRectangle(selected ? RenderUtils.GetBrush(RenderUtils.PaleBlueColor) : Brushes.White, e.Bounds);
            var option = _options[e.Index];
            var left = e.Bounds.Left + HiDpiUtils.ScaleValue(6);
            if (option.HasImage)
            {
                var part = option.Image;
                // Draws the part's Offset rectangle of its image at the part's size, centred
                // vertically in the row; the text then starts after it with a gap of 4.
                e.Graphics.DrawImage(part.Image, new Rectangle(left, e.Bounds.Top + (e.Bounds.Height - part.Height) / 2, part.Width, part.Height), part.Offset, GraphicsUnit.Pixel);
                left += part.Width + HiDpiUtils.ScaleValue(4);
            }
            var textRect = new Rectangle(left, e.Bounds.Top, e.Bounds.Right - left, e.Bounds.Height);
            TextRenderer.DrawText(e.Graphics, option.ToString(), Font, textRect, RenderUtils.BlackColor,
                TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine | TextFormatFlags.NoPrefix);
        }

        private void OnListMouseMove(object sender, MouseEventArgs e)
        {
            var index = _list.IndexFromPoint(e.Location);
            // Moves the selection to the row under the mouse so hovering highlights it; off the
            // rows, -1 leaves the selection as it is.
            if (index >= 0 && index != _list.SelectedIndex)
            {
                _list.SelectedIndex = index;
            }
        }

        private void OnListMouseClick(object sender, MouseEventArgs e)
        {
            SelectOption(_list.IndexFromPoint(e.Location));
        }

        private void OnListKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.Handled = true;
                // Enter picks the highlighted row and is marked handled so the key goes no
                // further.
                SelectOption(_list.SelectedIndex);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawRectangle(RenderUtils.BorderPen, 0, 0, Width - 1, Height - 1);
        }

        protected override void AfterShow()
        {
            if (_list.Visible)
            {
                // Focus goes to the list only when it is showing, so arrow keys and Enter reach
                // it.
                _list.Focus();
            }
        }
    }
}
