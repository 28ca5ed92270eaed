// Stands in for the mail client's object model: the base of its explorer and inspector windows.
using System;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Forms;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// An explorer or inspector: its form (Window) and its events (one events interface), which go
    /// to the sinks advised on it.
    /// </summary>
    public abstract class ClientWindowObject<TWindow> : ClientObject, IOLEWindow, IConnectionPointContainer
        where TWindow : Form
    {
        private readonly Guid _eventsIid;
        private readonly ConnectionPoints _connectionPoints;

        protected ClientWindowObject(OutlookApplication application, Guid eventsIid)
            : base(application)
        {
            _eventsIid = eventsIid;
            _connectionPoints = new ConnectionPoints(this, eventsIid);
        }

        public TWindow Window { get; protected set; }

        public bool IsOpen { get; private set; } = true;

        public object Parent
        {
            get { return Application; }
        }

        public string Caption
        {
            get { return Window.Text; }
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

        public void Activate()
        {
            Window.Show();
            Window.Activate();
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
            // In this stub, enumerating the connection points fails with E_NOTIMPL, so sinks can
            // only be reached through FindConnectionPoint with the events IID. This differs from
            // the IConnectionPointContainer contract, under which EnumConnectionPoints hands back
            // an enumerator over the container's connection points.
            throw NotSupported("EnumConnectionPoints");
        }

        internal void RaiseActivate()
        {
            Application.SetActiveWindow(this);
            Raise(ClientEvents.Activate);
        }

        internal void RaiseDeactivate()
        {
            Raise(ClientEvents.Deactivate);
        }

        /// <summary>
        /// The window is closing: Close goes to the sinks, then the object is gone.
        /// </summary>
        internal void CloseWindow(bool fromWindow)
        {
            if (!IsOpen)
            {
                return;
            }
            Raise(ClientEvents.Close);
            IsOpen = false;
            if (!fromWindow)
            {
                Window.Close();
            }
            Application.WindowClosed();
        }

        protected void Raise(int dispId, params object[] args)
        {
            _connectionPoints.Raise(_eventsIid, dispId, args);
        }
    }
}
