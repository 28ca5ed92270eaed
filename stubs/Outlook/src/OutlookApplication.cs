// Stands in for the mail client's object model: its Application object.
using System;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using Office.Common.Interop;
using SolvaTra.Outlook.Common.Interop;
using SolvatraRedLib;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// The root of the object model over the local mail store (the store of the MAPI wrapper
    /// stand-in, so entry ids are the same in both). It reports version 16.
    /// </summary>
    public sealed partial class OutlookApplication : IApplication, IConnectionPointContainer
    {
        public const string ClientVersion = "16.0.0.0";

        private readonly ConnectionPoints _connectionPoints;
        private object _activeWindow;
        private bool _quitting;

        public OutlookApplication()
        {
            _connectionPoints = new ConnectionPoints(this, ClientEvents.ApplicationEvents);
            Session = new OutlookNameSpace(this, new RDOSession());
            Explorers = new OutlookExplorers(this);
            Inspectors = new OutlookInspectors(this);
            COMAddIns = new ComAddIns(this);
            LanguageSettings = new LanguageSettings();
            TaskPaneFactory = new TaskPaneFactory(this);
        }

        /// <summary>
        /// Raised after the last window closed and the Quit event went out: the host ends its
        /// message loop.
        /// </summary>
        public event EventHandler Ended;

        public OutlookNameSpace Session { get; private set; }

        public OutlookExplorers Explorers { get; private set; }

        public OutlookInspectors Inspectors { get; private set; }

        public ComAddIns COMAddIns { get; private set; }

        public LanguageSettings LanguageSettings { get; private set; }

        public TaskPaneFactory TaskPaneFactory { get; private set; }

        public IApplication Application
        {
            get { return this; }
        }

        public OlObjectClass Class
        {
            get { return OlObjectClass.olApplication; }
        }

        public object Parent
        {
            get { return null; }
        }

        public string Name
        {
            get { return "Outlook"; }
        }

        public string Version
        {
            // This is always the fixed ClientVersion, whereas the client reports its full build
            // number.
            get { return ClientVersion; }
        }

        public string DefaultProfileName
        {
            get { return Session.CurrentProfileName; }
        }

        public IExplorer ActiveExplorer()
        {
            var explorer = _activeWindow as OutlookExplorer;
            if (explorer != null && explorer.IsOpen)
            {
                return explorer;
            }
            return Explorers.OpenWindows.LastOrDefault();
        }

        public IInspector ActiveInspector()
        {
            var inspector = _activeWindow as OutlookInspector;
            if (inspector != null && inspector.IsOpen)
            {
                return inspector;
            }
            return Inspectors.OpenWindows.LastOrDefault();
        }

        public object ActiveWindow()
        {
            if (_activeWindow != null && ((_activeWindow as OutlookExplorer)?.IsOpen ?? ((OutlookInspector)_activeWindow).IsOpen))
            {
                return _activeWindow;
            }
            return (object)ActiveInspector() ?? ActiveExplorer();
        }

        /// <summary>
        /// A new unsaved item in the Drafts folder; only mail and post items are known here. A new mail is HTML, the client's default.
        /// </summary>
        public object CreateItem(OlItemType itemType)
        {
            string messageClass;
            switch (itemType)
            {
                case OlItemType.olMailItem:
                    messageClass = "IPM.Note";
                    break;
                case OlItemType.olPostItem:
                    messageClass = "IPM.Post";
                    break;
                default:
                    // Only mail and post items can be made. The client also creates appointments,
                    // contacts, tasks, journal entries, notes and distribution lists, which throw
                    // here.
                    throw NotSupported("CreateItem(" + itemType + ")");
            }
            RDOFolder drafts = Session.Rdo.GetDefaultFolder(rdoDefaultFolders.olFolderDrafts);
            RDOMail item = drafts.Items.Add(messageClass);
            if (itemType == OlItemType.olMailItem)
            {
                item.HTMLBody = "<html><body></body></html>";
            }
            return OutlookItem.Wrap(this, item);
        }

        public INameSpace GetNamespace(string type)
        {
            if (!string.Equals(type, "MAPI", StringComparison.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Only the MAPI namespace exists", "type");
            }
            return Session;
        }

        /// <summary>
        /// Closes every window, then raises Quit and ends, as the client does. A call from another
        /// thread waits for the client's own thread, as a COM call into the client does.
        /// </summary>
        public void Quit()
        {
            Form window = Explorers.OpenWindows.Select(e => (Form)e.Window).Concat(Inspectors.OpenWindows.Select(i => i.Window)).FirstOrDefault();
            if (window != null && window.InvokeRequired)
            {
                window.Invoke(new Action(Quit));
                return;
            }
            if (_quitting)
            {
                return;
            }
            _quitting = true;
            foreach (OutlookInspector inspector in Inspectors.OpenWindows.ToArray())
            {
                inspector.Close(OlInspectorClose.olDiscard);
            }
            foreach (OutlookExplorer explorer in Explorers.OpenWindows.ToArray())
            {
                explorer.CloseWindow(false);
            }
            End();
        }

        INameSpace IApplication.Session
        {
            get { return Session; }
        }

        IExplorers IApplication.Explorers
        {
            get { return Explorers; }
        }

        IInspectors IApplication.Inspectors
        {
            get { return Inspectors; }
        }

        ICOMAddIns IApplication.COMAddIns
        {
            get { return COMAddIns; }
        }

        ILanguageSettings IApplication.LanguageSettings
        {
            get { return LanguageSettings; }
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
        /// ItemSend: the sinks may cancel the send.
        /// </summary>
        internal bool RaiseItemSend(object item)
        {
            var args = new object[] { item, false };
            _connectionPoints.Raise(ClientEvents.ApplicationEvents, ClientEvents.ItemSend, args);
            return !(bool)args[1];
        }

        internal void RaiseItemContextMenuDisplay(object commandBar, ISelection selection)
        {
            _connectionPoints.Raise(ClientEvents.ApplicationEvents, ClientEvents.ItemContextMenuDisplay, commandBar, selection);
        }

        internal void RaiseFolderContextMenuDisplay(object commandBar, IMAPIFolder folder)
        {
            _connectionPoints.Raise(ClientEvents.ApplicationEvents, ClientEvents.FolderContextMenuDisplay, commandBar, folder);
        }

        internal void SetActiveWindow(object window)
        {
            _activeWindow = window;
        }

        /// <summary>
        /// A window closed: when it was the last one, the client quits.
        /// </summary>
        internal void WindowClosed()
        {
            if (!_quitting && !Explorers.OpenWindows.Any() && !Inspectors.OpenWindows.Any())
            {
                _quitting = true;
                End();
            }
        }

        private System.Runtime.InteropServices.COMException NotSupported(string member)
        {
            // Any member the client implements but this class does not throws this COMException
            // instead of acting.
            return new System.Runtime.InteropServices.COMException("Application." + member + " is not available in the stand-in client", unchecked((int)0x80004001));
        }

        private void End()
        {
            _connectionPoints.Raise(ClientEvents.ApplicationEvents, ClientEvents.Quit);
            COMAddIns.DisconnectAll(true);
            Session.Logoff();
            Ended?.Invoke(this, EventArgs.Empty);
        }
    }
}
