// Stands in for the mail client's object model: an explorer (folder) window.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// An explorer: its window (ExplorerWindow) shows a folder's items and the reading pane, and
    /// its events go to the sinks advised on it.
    /// </summary>
    public sealed partial class OutlookExplorer : ClientObject, IExplorer, IOLEWindow, IConnectionPointContainer
    {
        private readonly ConnectionPoints _connectionPoints;
        private OutlookFolder _currentFolder;

        internal OutlookExplorer(OutlookApplication application, OutlookFolder folder)
            : base(application)
        {
            _connectionPoints = new ConnectionPoints(this, ClientEvents.ExplorerEvents);
            _currentFolder = folder;
            Window = new ExplorerWindow(this);
        }

        public ExplorerWindow Window { get; private set; }

        public bool IsOpen { get; private set; } = true;

        public OlObjectClass Class
        {
            get { return OlObjectClass.olExplorer; }
        }

        public object Parent
        {
            get { return Application; }
        }

        public string Caption
        {
            get { return Window.Text; }
        }

        /// <summary>
        /// Switching raises BeforeFolderSwitch (the sinks may cancel), then FolderSwitch.
        /// </summary>
        public IMAPIFolder CurrentFolder
        {
            get { return _currentFolder; }
            set { SwitchFolder((OutlookFolder)value); }
        }

        public ISelection Selection
        {
            get { return new OutlookSelection(Application, this, new List<object>(Window.SelectedItems)); }
        }

        public int Left
        {
            get { return Window.Left; }
            set { Window.Left = value; }
        }

        public int Top
        {
            get { return Window.Top; }
            set { Window.Top = value; }
        }

        public int Width
        {
            get { return Window.Width; }
            set { Window.Width = value; }
        }

        public int Height
        {
            get { return Window.Height; }
            set { Window.Height = value; }
        }

        public OlWindowState WindowState
        {
            get { return WindowStates.From(Window.WindowState); }
            set { Window.WindowState = WindowStates.To(value); }
        }

        IApplication IExplorer.Application
        {
            get { return Application; }
        }

        INameSpace IExplorer.Session
        {
            get { return Session; }
        }

        public void Display()
        {
            Window.Show();
        }

        public void Activate()
        {
            Window.Show();
            Window.Activate();
        }

        public void Close()
        {
            Window.Close();
        }

        public INavigationPane NavigationPane
        {
            get { return new NavigationPane(Application); }
        }

        public bool IsPaneVisible(OlPane pane)
        {
            switch (pane)
            {
                case OlPane.olPreview:
                    return Window.ReadingPaneVisible;
                case OlPane.olNavigationPane:
                case OlPane.olFolderList:
                    return true;
                default:
                    return false;
            }
        }

        public void ShowPane(OlPane pane, bool visible)
        {
            if (pane != OlPane.olPreview)
            {
                throw NotSupported("ShowPane(" + pane + ")");
            }
            Window.ReadingPaneVisible = visible;
        }

        /// <summary>
        /// Shows the items of the current folder whose subject, sender or body holds the query.
        /// </summary>
        public void Search(string query, OlSearchScope searchScope)
        {
            Window.ShowItems(query);
        }

        public void ClearSearch()
        {
            Window.ShowItems(null);
        }

        object IExplorer.CurrentView
        {
            get { return new OutlookView(Application, this); }
            set { throw NotSupported("CurrentView"); }
        }

        public void GetWindow(out IntPtr wnd)
        {
            wnd = Window.Handle;
        }

        public void ContextSensitiveHelp(bool fEnterMode)
        {
        }

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            _connectionPoints.Find(ref riid, out ppCP);
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum)
        {
            throw NotSupported("EnumConnectionPoints");
        }

        /// <summary>
        /// The user picked another folder; false when a sink cancelled the switch.
        /// </summary>
        internal bool SwitchFolder(OutlookFolder folder)
        {
            var args = new object[] { folder, false };
            _connectionPoints.Raise(ClientEvents.ExplorerEvents, ClientEvents.BeforeFolderSwitch, args);
            if ((bool)args[1])
            {
                return false;
            }
            _currentFolder = folder;
            Window.ShowFolder();
            _connectionPoints.Raise(ClientEvents.ExplorerEvents, ClientEvents.FolderSwitch);
            RaiseSelectionChange();
            return true;
        }

        internal void RaiseSelectionChange()
        {
            _connectionPoints.Raise(ClientEvents.ExplorerEvents, ClientEvents.SelectionChange);
        }

        internal void RaiseActivate()
        {
            Application.SetActiveWindow(this);
            _connectionPoints.Raise(ClientEvents.ExplorerEvents, ClientEvents.Activate);
        }

        internal void RaiseDeactivate()
        {
            _connectionPoints.Raise(ClientEvents.ExplorerEvents, ClientEvents.Deactivate);
        }

        /// <summary>
        /// The window is closing: Close goes to the sinks, then the explorer is gone.
        /// </summary>
        internal void CloseWindow(bool fromWindow)
        {
            if (!IsOpen)
            {
                return;
            }
            _connectionPoints.Raise(ClientEvents.ExplorerEvents, ClientEvents.Close);
            IsOpen = false;
            if (!fromWindow)
            {
                Window.Close();
            }
            Application.WindowClosed();
        }
    }
}
