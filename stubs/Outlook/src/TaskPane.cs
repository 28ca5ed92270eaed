// Stands in for an Office custom task pane of the mail client.
using System;
using Office.Common.Interop.CTP;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// A task pane: a window (MsoWorkPane) in the explorer's MsoDockRight hosting the content
    /// control; showing, hiding or resizing it re-lays the explorer out.
    /// </summary>
    public sealed class TaskPane : CustomTaskPane
    {
        private readonly OutlookApplication _application;
        private readonly TaskPaneFactory _factory;
        private readonly System.Windows.Forms.Control _content;
        private bool _visible;
        private int _width = 250;
        private CTPDockPosition _dockPosition = CTPDockPosition.msoCTPDockPositionRight;

        internal TaskPane(OutlookApplication application, TaskPaneFactory factory, OutlookExplorer explorer, string title, System.Windows.Forms.Control content)
        {
            _application = application;
            _factory = factory;
            _content = content;
            Explorer = explorer;
            Title = title;
            Host = new PaneWindow("MsoWorkPane", title) { Visible = false };
            content.Dock = System.Windows.Forms.DockStyle.Fill;
            Host.Controls.Add(content);
            explorer.Window.RightDock.Controls.Add(Host);
        }

        public event CustomTaskPaneEventHandler VisibleStateChange;

        public event CustomTaskPaneEventHandler DockPositionStateChange;

        internal OutlookExplorer Explorer { get; private set; }

        internal PaneWindow Host { get; private set; }

        public string Title { get; private set; }

        public object Application
        {
            get { return _application; }
        }

        public object Window
        {
            get { return Explorer; }
        }

        public object ContentControl
        {
            get { return _content; }
        }

        public bool Visible
        {
            get { return _visible; }
            set
            {
                if (_visible == value)
                {
                    return;
                }
                _visible = value;
                Host.Visible = value;
                _factory.LayoutDock(Explorer);
                VisibleStateChange?.Invoke(this);
            }
        }

        public int Width
        {
            get { return _width; }
            set
            {
                _width = value;
                _factory.LayoutDock(Explorer);
            }
        }

        public int Height
        {
            get { return Host.Height; }
            set { throw new InvalidOperationException("The height of a right-docked pane follows its window"); }
        }

        /// <summary>
        /// Panes dock at the right of the explorer only.
        /// </summary>
        public CTPDockPosition DockPosition
        {
            get { return _dockPosition; }
            set
            {
                // Any position but the right one throws NotSupportedException here, whereas the
                // Office task pane can also be docked left, top, bottom or floating.
                if (value != CTPDockPosition.msoCTPDockPositionRight)
                {
                    throw new NotSupportedException("The stand-in client docks task panes at the right only");
                }
                _dockPosition = value;
                DockPositionStateChange?.Invoke(this);
            }
        }

        /// <summary>
        /// The DockPosition setter ignores this value, whereas in Office it limits the positions
        /// the pane may be docked in.
        /// </summary>
        public CTPDockPositionRestrict DockPositionRestrict { get; set; }

        public void Delete()
        {
            _visible = false;
            Explorer.Window.RightDock.Controls.Remove(Host);
            Host.Dispose();
            _factory.Remove(this);
            _factory.LayoutDock(Explorer);
        }
    }
}
