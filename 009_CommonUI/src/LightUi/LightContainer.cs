using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace CommonUI.LightUi
{
    /// <summary>
    /// An element holding child elements: it paints them in the order they were added (after its own
    /// background), forwards mouse and key events to them, lays out those not laid out by its own
    /// Layout, and disposes them with itself.
    /// </summary>
    public class LightContainer : LightComponent
    {
        protected List<LightComponent> _childComponents = new List<LightComponent>();

        private readonly bool _mayGetFocus;

        public LightContainer()
            : this(false, false)
        {
        }

        public LightContainer(bool mayGetFocus)
            : this(mayGetFocus, false)
        {
        }

        public LightContainer(bool mayGetFocus, bool enableDoubleBuffering)
        {
            _mayGetFocus = mayGetFocus;
        }

        public LightContainer(Control parent)
            : this(parent, false, false)
        {
        }

        public LightContainer(Control parent, bool mayGetFocus)
            : this(parent, mayGetFocus, false)
        {
        }

        public LightContainer(Control parent, bool mayGetFocus, bool enableDoubleBuffering)
            : base(parent, false)
        {
            _mayGetFocus = mayGetFocus;
            if (enableDoubleBuffering && parent != null)
            {
                var property = typeof(Control).GetProperty("DoubleBuffered", BindingFlags.Instance | BindingFlags.NonPublic);
                property.SetValue(parent, true, null);
            }
        }

        protected override bool MayGetFocus
        {
            get { return _mayGetFocus; }
        }

        public void AddChildControl(LightComponent child)
        {
            _childComponents.Add(child);
            child.SetParentComponent(this);
        }

        internal void RemoveChildControl(LightComponent child)
        {
            _childComponents.Remove(child);
        }

        internal override void SetParentControl(Control host)
        {
            base.SetParentControl(host);
            foreach (var child in _childComponents.ToArray())
            {
                child.SetParentControl(host);
            }
        }

        /// <summary>
        /// Lays out the children not laid out since this container's layout began.
        /// </summary>
        protected override void Layout()
        {
            var serial = LayoutSerial;
            foreach (var child in _childComponents.ToArray())
            {
                if (child.Visible && child.LayoutSerial < serial)
                {
                    child.PerformLayout();
                }
            }
        }

        protected override void Paint(Graphics g, Rectangle clipRectangle)
        {
            foreach (var child in _childComponents.ToArray())
            {
                CallPaint(child, g, clipRectangle);
            }
        }

        protected void CallPaint(LightComponent child, Graphics g, Rectangle clipRectangle)
        {
            child.DoPaint(g, clipRectangle);
        }

        /// <summary>
        /// Whether the child is shown and at least partly inside this container.
        /// </summary>
        protected bool IsComponentVisible(LightComponent child)
        {
            return child.Visible && child.Bottom > 0 && child.Top < Height && child.Right > 0 && child.Left < Width;
        }

        /// <summary>
        /// Children the mouse has left are told first, so the one it entered sets the cursor last.
        /// </summary>
        protected override void MouseMove(MouseEventArgs e)
        {
            var children = _childComponents.ToArray();
            var done = new bool[children.Length];
            for (var i = 0; i < children.Length; i++)
            {
                var child = children[i];
                if (child.IsHovered && (!child.Visible || !child.IsMouseInControl(e.Location)))
                {
                    done[i] = true;
                    if (child.Visible)
                    {
                        child.DoMouseMove(e);
                    }
                    else
                    {
                        child.DoMouseLeave();
                    }
                }
            }
            for (var i = 0; i < children.Length; i++)
            {
                if (!done[i] && children[i].Visible)
                {
                    children[i].DoMouseMove(e);
                }
            }
        }

        protected override void MouseLeave()
        {
            foreach (var child in _childComponents.ToArray())
            {
                child.DoMouseLeave();
            }
        }

        /// <summary>
        /// Children under the mouse get the click first, the last added first; the container's own
        /// Click follows unless a child marked the click handled.
        /// </summary>
        protected override void MouseClick(LightMouseEventArgs e)
        {
            var children = _childComponents.ToArray();
            for (var i = children.Length - 1; i >= 0 && !e.Handled; i--)
            {
                children[i].DoMouseClick(e);
            }
            if (!e.Handled)
            {
                RaiseClick(e);
            }
        }

        protected override void KeyDown(KeyEventArgs e)
        {
            foreach (var child in _childComponents.ToArray())
            {
                if (e.Handled)
                {
                    break;
                }
                child.DoKeyDown(e);
            }
        }

        protected override void Disposed()
        {
            foreach (var child in _childComponents.ToArray())
            {
                child.Dispose();
            }
            base.Disposed();
        }
    }
}
