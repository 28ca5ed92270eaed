/*
 * Base class for lightweight elements that are drawn onto a WinForms host control instead of
 * owning windows. An element created with a host subscribes to the host's events and forwards them
 * through DoPaint, DoMouseMove, DoMouseClick and DoKeyDown, and subclasses extend these through
 * the protected virtual hooks. Child elements reach the host by walking up ParentComponent.
 * Coordinates are stored relative to the parent element and summed up the chain on demand, with
 * the host's vertical scroll value subtracted for painting and hit-testing. Tooltips and the set
 * of hosts currently in a layout pass are shared statically by all elements.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using CommonUI.Misc;
using SolvaTra.Common.Logging;

namespace CommonUI.LightUi
{
    /// <summary>
    /// A windowless element painted on an ordinary host Control. Bounds are relative to the parent
    /// element; the *Deep values are relative to the host, the *DeepScroll values also take away the
    /// host's scroll position. A top-level element hooks the host's paint, mouse, key, layout and
    /// dispose events and feeds them to its tree.
    /// </summary>
    public class LightComponent : IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// One ToolTip per host, shared by every element on it. GetToolTip creates it lazily, and
        /// it is removed when the host is disposed.
        /// </summary>
        private static readonly Dictionary<Control, ToolTip> _toolTips = new Dictionary<Control, ToolTip>();
        /// <summary>
        /// Hosts whose Layout event is being handled right now. InvalidateLayout checks this set so
        /// it does not call host.PerformLayout again from inside that host's own layout pass.
        /// </summary>
        private static readonly HashSet<Control> _hostsInLayout = new HashSet<Control>();

        /// <summary>
        /// The host control. A top-level element gets it directly; a child copies it from its
        /// parent element in SetParentComponent.
        /// </summary>
        protected Control _parent;

        private LightContainer _parentComponent;
        private Rectangle _bounds;
        private bool _visible = true;
        private bool _enabled = true;
        private bool _hovered;
        private bool _inLayout;
        private bool _isDisposed;
        private bool _hostEventsAttached;
        /// <summary>
        /// The value of the shared counter when this element's last layout began, so LayoutSerial
        /// values rise in the order layouts started across all elements.
        /// </summary>
        private long _layoutSerial;
        private static long _layoutCounter;

        protected LightComponent()
        {
            // AutoSize defaults to true; this class only stores it.
            AutoSize = true;
        }

        /// <summary>
        /// Passing a host makes this a top-level element that subscribes to the host's events at
        /// once. A null host leaves it to be attached later through SetParentComponent, which
        /// records the host but never subscribes to host events.
        /// </summary>
        protected LightComponent(Control parent, bool handleMouse)
            : this()
        {
            HandleMouse = handleMouse;
            if (parent != null)
            {
                _parent = parent;
                AttachHostEvents();
            }
        }

        public event Action<LightComponent, LightMouseEventArgs> Click;

        #region Bounds

        public Point Location
        {
            get { return _bounds.Location; }
            set { _bounds.Location = value; }
        }

        public Size Size
        {
            get { return _bounds.Size; }
            set { _bounds.Size = value; }
        }

        public int Left
        {
            get { return _bounds.X; }
            set { _bounds.X = value; }
        }

        public int Top
        {
            get { return _bounds.Y; }
            set { _bounds.Y = value; }
        }

        public int Width
        {
            get { return _bounds.Width; }
            set { _bounds.Width = value; }
        }

        public int Height
        {
            get { return _bounds.Height; }
            set { _bounds.Height = value; }
        }

        public int Right
        {
            get { return _bounds.Right; }
        }

        public int Bottom
        {
            get { return _bounds.Bottom; }
        }

        public int LeftDeep
        {
            // Sums Left along the parent chain. For example, Left 5 inside a parent whose LeftDeep
            // is 20 gives 25.
            get { return (_parentComponent != null ? _parentComponent.LeftDeep : 0) + Left; }
        }

        public int TopDeep
        {
            get { return (_parentComponent != null ? _parentComponent.TopDeep : 0) + Top; }
        }

        public int RightDeep
        {
            get { return LeftDeep + Width; }
        }

        public int BottomDeep
        {
            get { return TopDeep + Height; }
        }

        public int LeftDeepScroll
        {
            // Only vertical scrolling is applied, so this always equals LeftDeep.
            get { return LeftDeep; }
        }

        public int TopDeepScroll
        {
            // Subtracts the host's scroll value. For example, TopDeep 300 with ScrollValue 120
            // gives 180; the offset is 0 when this element or an ancestor sets IgnoreScroll.
            get { return TopDeep - GetScrollOffset(); }
        }

        public int RightDeepScroll
        {
            get { return LeftDeepScroll + Width; }
        }

        public int BottomDeepScroll
        {
            get { return TopDeepScroll + Height; }
        }

        /// <summary>
        /// The bounds in host coordinates with the scroll position taken away, as painted.
        /// </summary>
        public Rectangle BoundsDeepScroll
        {
            get { return new Rectangle(LeftDeepScroll, TopDeepScroll, Width, Height); }
        }

        public int MaxWidth { get; set; }

        public int MaxHeight { get; set; }

        public Size MaxSize
        {
            get { return new Size(MaxWidth, MaxHeight); }
            set
            {
                MaxWidth = value.Width;
                MaxHeight = value.Height;
            }
        }

        public bool AutoSize { get; set; }

        public Padding Padding { get; set; }

        /// <summary>
        /// An extra clip in host coordinates; empty means none.
        /// </summary>
        public Rectangle ClipBounds { get; set; }

        /// <summary>
        /// When set the element is not clipped to its parent element's bounds.
        /// </summary>
        public bool IgnoreImplicitClipBounds { get; set; }

        /// <summary>
        /// When set the element (and its children) stay in place while the host scrolls.
        /// </summary>
        public bool IgnoreScroll { get; set; }

        #endregion

        #region State

        public bool Visible
        {
            get { return _visible; }
            set
            {
                // Only a real change acts. Hiding a hovered element clears the hover first, so the
                // cursor and tooltip are reset, and then subclasses are notified.
                if (_visible != value)
                {
                    _visible = value;
                    if (!value && _hovered)
                    {
                        SetHovered(false);
                    }
                    OnVisibleChanged();
                }
            }
        }

        public virtual bool Enabled
        {
            get { return _enabled; }
            // Setting Enabled neither repaints nor changes hover state. The new value takes effect
            // at the next hover change, paint or click.
            set { _enabled = value; }
        }

        public object Tag { get; set; }

        public bool HandleMouse { get; set; }

        public string TooltipText { get; set; }

        public Cursor Cursor { get; set; }

        public Color BackColor { get; set; }

        public Color HoverBackColor { get; set; }

        public bool IsHovered
        {
            get { return _hovered; }
        }

        public bool IsDisposed
        {
            get { return _isDisposed; }
        }

        public LightContainer ParentComponent
        {
            get { return _parentComponent; }
        }

        #endregion

        #region Tree

        public Control GetParentControl()
        {
            // Walks up the element chain to the first element that has a host, and returns null
            // when none does.
            if (_parent != null)
            {
                return _parent;
            }
            return _parentComponent != null ? _parentComponent.GetParentControl() : null;
        }

        internal void SetParentComponent(LightContainer parentComponent)
        {
            // parentComponent must not be null. The host is copied only when the parent already
            // has one; no host events are subscribed here.
            _parentComponent = parentComponent;
            var host = parentComponent.GetParentControl();
            if (host != null)
            {
                SetParentControl(host);
            }
        }

        internal virtual void SetParentControl(Control host)
        {
            // Returns early when the host is unchanged, so ParentControlSet runs only on a real
            // change.
            if (_parent == host)
            {
                return;
            }
            _parent = host;
            ParentControlSet();
        }

        protected virtual void ParentControlSet()
        {
        }

        protected virtual void OnVisibleChanged()
        {
        }

        private int GetScrollOffset()
        {
            // An IgnoreScroll anywhere from this element up to the root pins the whole subtree, so
            // the offset is 0. Otherwise the offset is the host's ScrollValue when the host is a
            // ScrollableVerticalControl, and 0 for any other host.
            for (var c = this; c != null; c = c._parentComponent)
            {
                if (c.IgnoreScroll)
                {
                    return 0;
                }
            }
            var scrollable = GetParentControl() as ScrollableVerticalControl;
            return scrollable != null ? scrollable.ScrollValue : 0;
        }

        protected int GetVerticalOffsetDeep()
        {
            return TopDeepScroll;
        }

        #endregion

        #region Layout

        public virtual void PerformLayout()
        {
            // A call made while Layout is already running is a no-op, and disposed elements never
            // lay out. The finally block clears the flag even if Layout throws.
            if (_inLayout || _isDisposed)
            {
                return;
            }
            _inLayout = true;
            // Each pass takes the next value from the shared counter. If the last pass anywhere
            // got 41, this element gets 42.
            _layoutSerial = ++_layoutCounter;
            try
            {
                Layout();
            }
            finally
            {
                _inLayout = false;
            }
        }

        internal long LayoutSerial
        {
            get { return _layoutSerial; }
        }

        protected virtual void Layout()
        {
        }

        public void InvalidateLayout()
        {
            InvalidateLayout(true, true);
        }

        /// <summary>
        /// Lays this element out again; with layoutParent the whole host is laid out (so parents can
        /// follow a changed size), and with invalidateUi the host is repainted.
        /// </summary>
        public void InvalidateLayout(bool invalidateUi, bool layoutParent = true)
        {
            var host = GetParentControl();
            // Prefers a full host layout, which reaches top-level elements through OnHostLayout.
            // If the host is already inside its own layout pass, or there is no host, the root
            // element is laid out instead. Without layoutParent only this element is laid out.
            if (layoutParent && host != null && !_hostsInLayout.Contains(host))
            {
                host.PerformLayout();
            }
            else if (layoutParent && _parentComponent != null)
            {
                GetTopComponent().PerformLayout();
            }
            else
            {
                PerformLayout();
            }
            // The repaint is requested after layout so it sees the new bounds, and it covers the
            // whole host because sizes may have changed.
            if (invalidateUi && host != null)
            {
                host.Invalidate();
            }
        }

        private LightComponent GetTopComponent()
        {
            var c = this;
            while (c._parentComponent != null)
            {
                c = c._parentComponent;
            }
            return c;
        }

        #endregion

        #region Painting

        public void InvalidateUi()
        {
            InvalidateUi(false);
        }

        /// <summary>
        /// Repaints this element's area, or the whole host with invalidateAll.
        /// </summary>
        public void InvalidateUi(bool invalidateAll)
        {
            var host = GetParentControl();
            if (host == null || host.IsDisposed)
            {
                return;
            }
            if (invalidateAll)
            {
                host.Invalidate();
            }
            else
            {
                // Adds a one-pixel margin on every side. For example, 10,10,50,20 becomes
                // 9,9,52,22.
                var rect = BoundsDeepScroll;
                rect.Inflate(1, 1);
                host.Invalidate(rect);
            }
        }

        /// <summary>
        /// Paints background then content, clipped to clipRectangle, ClipBounds and (unless ignored)
        /// the parent's bounds. Does nothing for a hidden element or one outside the clip.
        /// </summary>
        internal void DoPaint(Graphics g, Rectangle clipRectangle)
        {
            if (!_visible || _isDisposed)
            {
                return;
            }
            // The clip narrows in steps: first the paint area, then ClipBounds, then the parent's
            // effective clip, which itself recurses up the tree.
            RectangleF clip = clipRectangle;
            if (ClipBounds != Rectangle.Empty)
            {
                clip = RectangleF.Intersect(clip, new RectangleF(ClipBounds.X, ClipBounds.Y, ClipBounds.Width, ClipBounds.Height));
            }
            if (!IgnoreImplicitClipBounds && _parentComponent != null)
            {
                clip = RectangleF.Intersect(clip, _parentComponent.GetEffectiveClip());
            }
            var bounds = BoundsDeepScroll;
            // Returns early when the clip is empty or misses this element, so elements outside the
            // paint area paint nothing.
            if (clip.Width <= 0 || clip.Height <= 0 || !clip.IntersectsWith(bounds))
            {
                return;
            }
            // The previous clip is restored in finally, so a failing Paint cannot leave the
            // narrowed clip on the Graphics for elements painted later.
            var oldClip = g.Clip;
            try
            {
                g.SetClip(clip, System.Drawing.Drawing2D.CombineMode.Intersect);
                // The integer rectangle handed to subclasses. Rectangle.Ceiling rounds the float
                // clip outward, and the result is kept inside the host's paint area.
                var paintClip = Rectangle.Intersect(clipRectangle, Rectangle.Ceiling(clip));
                PaintBackground(g, paintClip);
                Paint(g, paintClip);
            }
            catch (Exception ex)
            {
                // Paint exceptions are logged and swallowed so one failing element does not abort
                // the host's Paint handler.
                _log.Error("Paint failed", ex);
            }
            finally
            {
                g.Clip = oldClip;
                oldClip.Dispose();
            }
        }

        internal RectangleF GetEffectiveClip()
        {
            // Follows the same chain as DoPaint but starts from this element's own painted bounds,
            // giving the area its children may draw into.
            RectangleF clip = BoundsDeepScroll;
            if (ClipBounds != Rectangle.Empty)
            {
                clip = RectangleF.Intersect(clip, new RectangleF(ClipBounds.X, ClipBounds.Y, ClipBounds.Width, ClipBounds.Height));
            }
            if (!IgnoreImplicitClipBounds && _parentComponent != null)
            {
                clip = RectangleF.Intersect(clip, _parentComponent.GetEffectiveClip());
            }
            return clip;
        }

        protected virtual void PaintBackground(Graphics g, Rectangle clipRectangle)
        {
            // The hover color is used only while the element is hovered, handles the mouse, is
            // enabled and has a hover color set. A fully transparent or empty color fills nothing.
            var color = _hovered && HandleMouse && _enabled && HoverBackColor != Color.Empty ? HoverBackColor : BackColor;
            if (color != Color.Empty && color.A > 0)
            {
                g.FillRectangle(RenderUtils.GetBrush(color), BoundsDeepScroll);
            }
        }

        protected virtual void Paint(Graphics g, Rectangle clipRectangle)
        {
        }

        #endregion

        #region Mouse and keys

        public bool IsMouseInControl()
        {
            var host = GetParentControl();
            if (host == null || host.IsDisposed)
            {
                return false;
            }
            // Converts the screen cursor position to host client coordinates, the same space as
            // BoundsDeepScroll.
            return IsMouseInControl(host.PointToClient(Control.MousePosition));
        }

        public bool IsMouseInControl(Point clientPoint)
        {
            return BoundsDeepScroll.Contains(clientPoint);
        }

        internal void DoMouseMove(MouseEventArgs e)
        {
            if (!_visible || _isDisposed)
            {
                return;
            }
            // Hover is recomputed from the move position and applied before MouseMove, so
            // subclasses already see the new IsHovered.
            var inside = IsMouseInControl(e.Location);
            if (inside != _hovered)
            {
                SetHovered(inside);
            }
            MouseMove(e);
        }

        internal void DoMouseLeave()
        {
            // Leaving the host clears hover on this element whatever the last position was.
            if (_hovered)
            {
                SetHovered(false);
            }
            MouseLeave();
        }

        /// <summary>
        /// The tooltip shown while the mouse is over the element, or null for none.
        /// </summary>
        protected virtual string GetTooltipText()
        {
            return TooltipText;
        }

        private void SetHovered(bool hovered)
        {
            _hovered = hovered;
            var host = GetParentControl();
            if (host == null || host.IsDisposed)
            {
                return;
            }
            var active = HandleMouse && _enabled;
            // The cursor is switched only for an active element that has a Cursor or a click
            // handler, with Hand as the default. When the hover ends, the host cursor goes back to
            // Default.
            if (active && (Cursor != null || HasClickHandler))
            {
                host.Cursor = hovered ? (Cursor ?? Cursors.Hand) : Cursors.Default;
            }
            // Hovering with tooltip text sets the host's shared tooltip, and leaving clears it.
            // Hovering without text leaves any existing tooltip as it is.
            var tooltip = hovered ? GetTooltipText() : null;
            if (hovered && !string.IsNullOrEmpty(tooltip))
            {
                GetToolTip(host).SetToolTip(host, tooltip);
            }
            else if (!hovered)
            {
                ToolTip toolTip;
                if (_toolTips.TryGetValue(host, out toolTip))
                {
                    toolTip.SetToolTip(host, null);
                }
            }
            // OnHoverChanged and the repaint run only when hover can change behaviour or
            // appearance, meaning the element is active or has a hover color.
            if (active || HoverBackColor != Color.Empty)
            {
                OnHoverChanged();
                InvalidateUi();
            }
        }

        protected virtual bool HasClickHandler
        {
            get { return Click != null; }
        }

        protected virtual void OnHoverChanged()
        {
        }

        private static ToolTip GetToolTip(Control host)
        {
            ToolTip toolTip;
            // Creates the host's ToolTip on first use and ties its lifetime to the host. When the
            // host is disposed, the entry is removed and the ToolTip is disposed.
            if (!_toolTips.TryGetValue(host, out toolTip))
            {
                toolTip = new ToolTip();
                _toolTips.Add(host, toolTip);
                host.Disposed += (s, e) =>
                {
                    _toolTips.Remove(host);
                    toolTip.Dispose();
                };
            }
            return toolTip;
        }

        internal void DoMouseClick(LightMouseEventArgs e)
        {
            // An element given a click reacts only when the pointer lies inside its painted
            // bounds.
            if (!_visible || _isDisposed || !IsMouseInControl(e.Location))
            {
                return;
            }
            MouseClick(e);
        }

        internal void DoKeyDown(KeyEventArgs e)
        {
            if (!_visible || _isDisposed)
            {
                return;
            }
            KeyDown(e);
        }

        protected virtual void MouseMove(MouseEventArgs e)
        {
        }

        protected virtual void MouseLeave()
        {
        }

        /// <summary>
        /// Raises Click when the element handles the mouse and is enabled.
        /// </summary>
        protected virtual void MouseClick(LightMouseEventArgs e)
        {
            RaiseClick(e);
        }

        protected virtual void RaiseClick(LightMouseEventArgs e)
        {
            // Click is raised only for an enabled element that handles the mouse and has
            // subscribers.
            if (HandleMouse && _enabled && Click != null)
            {
                Click(this, e);
            }
        }

        protected virtual void KeyDown(KeyEventArgs e)
        {
        }

        public void Focus()
        {
            // Elements have no focus of their own, so focus goes to the host control when it can
            // take it.
            var host = GetParentControl();
            if (host != null && host.CanFocus)
            {
                host.Focus();
            }
        }

        public void ScrollIntoView()
        {
            ScrollIntoView(TopDeep, BottomDeep);
        }

        /// <summary>
        /// Scrolls the host so that the range top..bottom (host coordinates without scroll) is shown.
        /// </summary>
        public void ScrollIntoView(int top, int bottom)
        {
            // Only a ScrollableVerticalControl host is scrolled; any other host is left alone.
            var scrollable = GetParentControl() as ScrollableVerticalControl;
            if (scrollable == null)
            {
                return;
            }
            var viewHeight = scrollable.ClientSize.Height;
            // A range starting above the view is aligned to the top. A range ending below the view
            // is scrolled until its bottom shows, but never past its top. With view height 200,
            // ScrollValue 0 and range 150..400, the scroll becomes min(150, 200) = 150.
            if (top < scrollable.ScrollValue)
            {
                scrollable.ScrollValue = top;
            }
            else if (bottom > scrollable.ScrollValue + viewHeight)
            {
                scrollable.ScrollValue = Math.Min(top, bottom - viewHeight);
            }
        }

        #endregion

        #region Host events

        private void AttachHostEvents()
        {
            // Guarded so the host's events are subscribed only once. DetachHostEvents removes
            // exactly the same list.
            if (_hostEventsAttached)
            {
                return;
            }
            _hostEventsAttached = true;
            _parent.Paint += OnHostPaint;
            _parent.MouseMove += OnHostMouseMove;
            _parent.MouseLeave += OnHostMouseLeave;
            _parent.MouseDown += OnHostMouseDown;
            _parent.MouseClick += OnHostMouseClick;
            _parent.MouseDoubleClick += OnHostMouseDoubleClick;
            _parent.KeyDown += OnHostKeyDown;
            _parent.Layout += OnHostLayout;
            _parent.Disposed += OnHostDisposed;
        }

        private void DetachHostEvents()
        {
            if (!_hostEventsAttached)
            {
                return;
            }
            _hostEventsAttached = false;
            _parent.Paint -= OnHostPaint;
            _parent.MouseMove -= OnHostMouseMove;
            _parent.MouseLeave -= OnHostMouseLeave;
            _parent.MouseDown -= OnHostMouseDown;
            _parent.MouseClick -= OnHostMouseClick;
            _parent.MouseDoubleClick -= OnHostMouseDoubleClick;
            _parent.KeyDown -= OnHostKeyDown;
            _parent.Layout -= OnHostLayout;
            _parent.Disposed -= OnHostDisposed;
        }

        private void OnHostPaint(object sender, PaintEventArgs e)
        {
            DoPaint(e.Graphics, e.ClipRectangle);
        }

        private void OnHostMouseMove(object sender, MouseEventArgs e)
        {
            DoMouseMove(e);
        }

        private void OnHostMouseLeave(object sender, EventArgs e)
        {
            DoMouseLeave();
        }

        protected virtual bool MayGetFocus
        {
            get { return false; }
        }

        private void OnHostMouseDown(object sender, MouseEventArgs e)
        {
            // Only elements whose MayGetFocus is true take focus, and only on a mouse down over
            // them.
            if (MayGetFocus && _visible && IsMouseInControl(e.Location))
            {
                Focus();
            }
        }

        private void OnHostMouseClick(object sender, MouseEventArgs e)
        {
            // The last argument is false here and true in the double-click handler; both routes go
            // through DoMouseClick.
            DoMouseClick(new LightMouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta, false));
        }

        private void OnHostMouseDoubleClick(object sender, MouseEventArgs e)
        {
            DoMouseClick(new LightMouseEventArgs(e.Button, e.Clicks, e.X, e.Y, e.Delta, true));
        }

        private void OnHostKeyDown(object sender, KeyEventArgs e)
        {
            DoKeyDown(e);
        }

        private void OnHostLayout(object sender, LayoutEventArgs e)
        {
            // Marks the host as being in layout, so InvalidateLayout calls made during Layout do
            // not re-enter host.PerformLayout. Only the handler that added the host removes it, so
            // nested passes for the same host keep the mark.
            var added = _hostsInLayout.Add(_parent);
            try
            {
                PerformLayout();
            }
            finally
            {
                if (added)
                {
                    _hostsInLayout.Remove(_parent);
                }
            }
        }

        private void OnHostDisposed(object sender, EventArgs e)
        {
            // Disposing the host disposes this top-level element, which also removes these
            // handlers.
            Dispose();
        }

        #endregion

        public void Dispose()
        {
            // Repeated calls do nothing. The flag is set first so paint and input see the element
            // as disposed, host events are removed before the Disposed hook runs, and exceptions
            // from that hook are logged.
            if (_isDisposed)
            {
                return;
            }
            _isDisposed = true;
            if (_parent != null)
            {
                DetachHostEvents();
            }
            try
            {
                Disposed();
            }
            catch (Exception ex)
            {
                _log.Error("Dispose failed", ex);
            }
        }

        protected virtual void Disposed()
        {
        }
    }
}
