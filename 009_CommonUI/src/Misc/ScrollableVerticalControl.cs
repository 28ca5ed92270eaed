/*
 * A control that scrolls its content itself instead of moving child controls. ScrollValue is the
 * content offset in pixels, kept between 0 and MaxScrollValue, and a VScrollBar placed by hand at
 * the right edge mirrors it both ways. Setting ScrollClientHeight or resizing reruns
 * PerformScrollerLayout, which re-clamps the offset and refits the bar's range. Every change of
 * offset raises ScrollValueChanged, repaints and replays a mouse move. The _updatingScrollBar flag
 * keeps bar updates made from code from feeding back into ScrollValue.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CommonUI.Misc
{
    /// <summary>
    /// A host Control with its own vertical scroller over ScrollClientHeight pixels of content.
    /// Light elements on it paint ScrollValue pixels higher (their *DeepScroll bounds).
    /// </summary>
    public class ScrollableVerticalControl : Control
    {
        /// <summary>
        /// Pixels scrolled per wheel notch; the bar's arrows scroll half that.
        /// </summary>
        private const int WheelStep = 48;

        private readonly VScrollBar _scrollBar;
        private int _scrollClientHeight;
        private int _scrollValue;
        private bool _scrollVisible;
        private bool _scrollAlwaysVisible;
        private bool _updatingScrollBar;

        public event EventHandler ScrollValueChanged;

        public ScrollableVerticalControl()
        {
            // Selectable lets the control take focus, and with it keyboard and wheel input.
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.ResizeRedraw | ControlStyles.Selectable, true);
            _scrollBar = new VScrollBar { Visible = false, Minimum = 0, SmallChange = WheelStep / 2 };
            _scrollBar.ValueChanged += OnScrollBarValueChanged;
            SuspendLayout();
            Controls.Add(_scrollBar);
            ResumeLayout(false);
        }

        public bool ScrollVisible
        {
            get { return _scrollVisible; }
            set
            {
                // This setter does not look at the content height; the next ScrollClientHeight
                // assignment decides visibility again.
                _scrollVisible = value;
                PerformScrollerLayout();
            }
        }

        public bool ScrollAlwaysVisible
        {
            get { return _scrollAlwaysVisible; }
            set
            {
                _scrollAlwaysVisible = value;
                // Turning this off leaves the bar showing until ScrollClientHeight is set again.
                if (value)
                {
                    ScrollVisible = true;
                }
            }
        }

        /// <summary>
        /// The height of the content; setting it shows the scroller when the content is taller than
        /// the control (or always, with ScrollAlwaysVisible) and hides it otherwise.
        /// </summary>
        public int ScrollClientHeight
        {
            get { return _scrollClientHeight; }
            set
            {
                _scrollClientHeight = Math.Max(0, value);
                // Visibility is decided here and by the two setters above; a resize refits the bar
                // but keeps its visibility.
                _scrollVisible = _scrollAlwaysVisible || _scrollClientHeight > ClientSize.Height;
                PerformScrollerLayout();
            }
        }

        public int MaxScrollValue
        {
            get { return Math.Max(0, _scrollClientHeight - ClientSize.Height); }
        }

        public int ScrollValue
        {
            get { return _scrollValue; }
            set
            {
                // Example: content 1000 and client 300 give a range of 0 to 700, so setting 900
                // stores 700. Setting the value already stored raises nothing.
                var newValue = Math.Max(0, Math.Min(MaxScrollValue, value));
                if (newValue == _scrollValue)
                {
                    return;
                }
                _scrollValue = newValue;
                UpdateScrollBarValue();
                OnScrollValueChanged();
            }
        }

        /// <summary>
        /// The width left for content: the client width less the scroller when it shows.
        /// </summary>
        public int GetWidth()
        {
            return ClientSize.Width - (_scrollVisible ? _scrollBar.Width : 0);
        }

        /// <summary>
        /// Places the scroller at the right edge and fits its range to the content and the current value.
        /// </summary>
        public void PerformScrollerLayout()
        {
            var height = ClientSize.Height;
            _scrollBar.Bounds = new Rectangle(ClientSize.Width - SystemInformation.VerticalScrollBarWidth, 0, SystemInformation.VerticalScrollBarWidth, height);
            _scrollBar.Visible = _scrollVisible;
            // The bar can show and yet stay disabled when the content fits.
            _scrollBar.Enabled = _scrollClientHeight > height;
            if (_scrollValue > MaxScrollValue)
            {
                // A taller client or shorter content can leave the offset past the end, so it is
                // clamped here and the event raised.
                _scrollValue = MaxScrollValue;
                OnScrollValueChanged();
            }
            _updatingScrollBar = true;
            try
            {
                // Maximum is the content height less 1 and LargeChange is the client height, so
                // the highest value the bar can reach is MaxScrollValue: for 1000 and 300, 999 -
                // 300 + 1 = 700.
                _scrollBar.Maximum = Math.Max(0, _scrollClientHeight - 1);
                _scrollBar.LargeChange = Math.Max(1, height);
                _scrollBar.Value = Math.Min(_scrollValue, Math.Max(0, _scrollBar.Maximum - _scrollBar.LargeChange + 1));
            }
            finally
            {
                _updatingScrollBar = false;
            }
        }

        public void ScrollPageDown()
        {
            ScrollValue += ClientSize.Height;
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            if (_scrollVisible)
            {
                // A standard notch of 120 moves 48 pixels, up for a positive delta, and
                // ScrollValue clamps the result.
                ScrollValue -= e.Delta * WheelStep / 120;
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            PerformScrollerLayout();
        }

        /// <summary>
        /// Repaints and lets the light elements under the mouse update their hover state.
        /// </summary>
        protected virtual void OnScrollValueChanged()
        {
            if (ScrollValueChanged != null)
            {
                ScrollValueChanged(this, EventArgs.Empty);
            }
            Invalidate();
            if (IsHandleCreated && !IsDisposed)
            {
                // A mouse move at the unmoved cursor lets the elements now under it take hover and
                // the ones scrolled away drop it.
                var point = PointToClient(MousePosition);
                if (ClientRectangle.Contains(point))
                {
                    OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, point.X, point.Y, 0));
                }
            }
        }

        private void UpdateScrollBarValue()
        {
            _updatingScrollBar = true;
            try
            {
                _scrollBar.Value = Math.Max(_scrollBar.Minimum, Math.Min(_scrollValue, Math.Max(0, _scrollBar.Maximum - _scrollBar.LargeChange + 1)));
            }
            finally
            {
                _updatingScrollBar = false;
            }
        }

        private void OnScrollBarValueChanged(object sender, EventArgs e)
        {
            if (!_updatingScrollBar)
            {
                // Only the user's moves of the bar reach ScrollValue, because values set from code
                // raise this with the flag on.
                ScrollValue = _scrollBar.Value;
            }
        }
    }
}
