// Stands in for the mail client's object model: an explorer (folder) window.
using System.Collections.Generic;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// An explorer: its window (ExplorerWindow) shows a folder's items and the reading pane, and
    /// its events go to the sinks advised on it.
    /// </summary>
    public sealed partial class OutlookExplorer : ClientWindowObject<ExplorerWindow>, IExplorer
    {
        private OutlookFolder _currentFolder;

        internal OutlookExplorer(OutlookApplication application, OutlookFolder folder)
            : base(application, ClientEvents.ExplorerEvents)
        {
            _currentFolder = folder;
            Window = new ExplorerWindow(this);
        }

        public OlObjectClass Class
        {
            get { return OlObjectClass.olExplorer; }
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

        /// <summary>
        /// The user picked another folder; false when a sink cancelled the switch.
        /// </summary>
        internal bool SwitchFolder(OutlookFolder folder)
        {
            var args = new object[] { folder, false };
            Raise(ClientEvents.BeforeFolderSwitch, args);
            if ((bool)args[1])
            {
                return false;
            }
            _currentFolder = folder;
            Window.ShowFolder();
            Raise(ClientEvents.FolderSwitch);
            RaiseSelectionChange();
            return true;
        }

        internal void RaiseSelectionChange()
        {
            Raise(ClientEvents.SelectionChange);
        }
    }
}
