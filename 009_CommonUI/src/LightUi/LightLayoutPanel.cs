/*
 * Builds a wrapping flow layout. Layout collects the visible items, the empty-text label and the
 * add label into one ordered flow and sizes each one. It then breaks the flow into lines by the
 * available width and places each line with its components centred vertically on the tallest one,
 * using a scaled 4-pixel gap between components and between lines. The panel's Height, and its
 * Width under AutoSize, come from the placed lines, and the first line's height is kept for
 * LineHeight. The panel owns items added through Add: Remove disposes them.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace CommonUI.LightUi
{
    /// <summary>
    /// Lays its items out in lines, left to right (or from the right with RightToLeft), wrapping at
    /// its width (one item a line with SingleItemInRow). An "add" link label follows the items (or
    /// leads them with HasItemsLabelFirst) when clickable; with no items the empty text shows.
    /// Clicking either label raises LabelClick. With AutoSize the width follows the items.
    /// </summary>
    public class LightLayoutPanel : LightContainer
    {
        private readonly List<LightComponent> _items = new List<LightComponent>();
        /// <summary>
        /// _emptyLabel and _addLabel are child controls but are never in _items, so Controls, Clear
        /// and the ItemMaxWidth/SingleItemInRow sizing leave them alone.
        /// </summary>
        private readonly LightLabel _emptyLabel;
        private readonly LightLabel _addLabel;
        /// <summary>
        /// Height of the first laid-out line; 0 before a layout or with no lines, when LineHeight
        /// falls back to the font height.
        /// </summary>
        private int _lineHeight;

        public LightLayoutPanel()
            : this(null)
        {
        }

        public LightLayoutPanel(string emptyItemsText = null, Color linkColor = default(Color), bool clickable = false, string addItemText = null)
        {
            AutoSize = false;
            var color = linkColor == default(Color) ? RenderUtils.LinkBlueColor : linkColor;
            // When both texts match, no empty label is made; only the add label can appear (when
            // clickable), so one link stands for both.
            if (emptyItemsText != null && emptyItemsText != addItemText)
            {
                // The empty label is a clickable link colour only when the panel is clickable;
                // otherwise it is plain dark text.
                _emptyLabel = new LightLabel(emptyItemsText, RenderUtils.Segoe8, clickable ? color : RenderUtils.LightBlackColor, clickable);
                _emptyLabel.HoverFont = RenderUtils.Segoe8Underline;
                _emptyLabel.Click += OnLabelClick;
                AddChildControl(_emptyLabel);
            }
            // The add label falls back to the empty text when no add text is given.
            if (clickable && (addItemText ?? emptyItemsText) != null)
            {
                _addLabel = new LightLabel(addItemText ?? emptyItemsText, RenderUtils.Segoe8, color, true);
                _addLabel.HoverFont = RenderUtils.Segoe8Underline;
                _addLabel.Click += OnLabelClick;
                AddChildControl(_addLabel);
            }
        }

        public event Action<LightComponent, LightMouseEventArgs> LabelClick;

        public IList<LightComponent> Controls
        {
            get { return _items.AsReadOnly(); }
        }

        public int LineHeight
        {
            get { return _lineHeight > 0 ? _lineHeight : RenderUtils.Segoe8.Height; }
        }

        public int ItemMaxWidth { get; set; }

        public bool HasItemsLabelFirst { get; set; }

        public bool SingleItemInRow { get; set; }

        public bool RightToLeft { get; set; }

        public void Add(LightComponent item)
        {
            _items.Add(item);
            AddChildControl(item);
        }

        public void AddRange(IEnumerable<LightComponent> items)
        {
            foreach (var item in items)
            {
                Add(item);
            }
        }

        public void Remove(LightComponent item)
        {
            if (_items.Remove(item))
            {
                RemoveChildControl(item);
                // Removed items are disposed, so an item must not be used again after Remove or
                // Clear.
                item.Dispose();
            }
        }

        public void Clear()
        {
            // Iterates over a copy because Remove changes _items.
            foreach (var item in _items.ToArray())
            {
                Remove(item);
            }
        }

        private void OnLabelClick(LightComponent label, LightMouseEventArgs e)
        {
            if (LabelClick != null)
            {
                LabelClick(label, e);
            }
        }

        protected override void Layout()
        {
            var flow = new List<LightComponent>();
            if (_emptyLabel != null)
            {
                // The empty label shows only while there are no items at all, even hidden ones.
                _emptyLabel.Visible = _items.Count == 0;
            }
            if (_addLabel != null && HasItemsLabelFirst)
            {
                flow.Add(_addLabel);
            }
            if (_items.Count == 0 && _emptyLabel != null)
            {
                flow.Add(_emptyLabel);
            }
            foreach (var item in _items)
            {
                if (item.Visible)
                {
                    flow.Add(item);
                }
            }
            if (_addLabel != null && !HasItemsLabelFirst)
            {
                flow.Add(_addLabel);
            }

            foreach (var component in flow)
            {
                if (ItemMaxWidth > 0 && _items.Contains(component))
                {
                    component.MaxWidth = ItemMaxWidth;
                }
                // Applies only with a fixed width; under AutoSize the width comes from the items.
                if (SingleItemInRow && !AutoSize && _items.Contains(component))
                {
                    // An item alone on its line takes the whole line.
                    component.Width = Math.Max(1, Width - Padding.Horizontal);
                }
                component.PerformLayout();
            }

            var gap = HiDpiUtils.ScaleValue(4);
            // Under AutoSize there is no width limit, so everything sits on one line unless
            // SingleItemInRow is set.
            var available = AutoSize ? int.MaxValue : Math.Max(1, Width - Padding.Horizontal);
            var lines = new List<List<LightComponent>>();
            var line = new List<LightComponent>();
            var lineWidth = 0;
            foreach (var component in flow)
            {
                var needed = (line.Count > 0 ? gap : 0) + component.Width;
                // A component wider than the line still gets a line of its own; it is never split
                // or dropped. Example: available 100, gap 4, widths 40, 40, 30: 40, then 40+44=84,
                // then 84+34=118 > 100, so 30 starts a second line.
                if (line.Count > 0 && (SingleItemInRow || lineWidth + needed > available))
                {
                    lines.Add(line);
                    line = new List<LightComponent>();
                    lineWidth = 0;
                    // The first component on a new line needs no leading gap.
                    needed = component.Width;
                }
                line.Add(component);
                lineWidth += needed;
            }
            if (line.Count > 0)
            {
                lines.Add(line);
            }

            var top = Padding.Top;
            var widest = 0;
            _lineHeight = 0;
            foreach (var row in lines)
            {
                var height = 0;
                var width = 0;
                foreach (var component in row)
                {
                    height = Math.Max(height, component.Height);
                    width += (width > 0 ? gap : 0) + component.Width;
                }
                if (_lineHeight == 0)
                {
                    _lineHeight = height;
                }
                widest = Math.Max(widest, width);
                // With RightToLeft and a fixed width the line is right-aligned, starting at
                // Padding.Left + available - width; under AutoSize it starts at the left padding.
                var x = RightToLeft && !AutoSize ? Padding.Left + available - width : Padding.Left;
                if (RightToLeft)
                {
                    // Reversing puts the first flowed component at the right end; it changes only
                    // this line list, not _items.
                    row.Reverse();
                }
                foreach (var component in row)
                {
                    component.Location = new Point(x, top + (height - component.Height) / 2);
                    x += component.Width + gap;
                }
                top += height + gap;
            }
            // Takes back the gap after the last line before adding the bottom padding; with no
            // lines Height is just the vertical padding.
            Height = (lines.Count > 0 ? top - gap : top) + Padding.Bottom;
            if (AutoSize)
            {
                Width = widest + Padding.Horizontal;
            }
        }
    }
}
