// Stands in for the mail client's object model: an inspector (item) window.
using System;
using System.Runtime.InteropServices.ComTypes;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    public sealed partial class OutlookInspector : ClientObject, IInspector, IOLEWindow, IConnectionPointContainer
    {
        private readonly ConnectionPoints _connectionPoints;

        private readonly object _currentItem;

        /// <summary>
        /// An inspector on a mail item, or on another item (currentItem) whose message that mail item holds.
        /// </summary>
        internal OutlookInspector(OutlookApplication application, OutlookMailItem item, object currentItem = null)
            : base(application)
        {
            _connectionPoints = new ConnectionPoints(this, ClientEvents.InspectorEvents);
            Item = item;
            _currentItem = currentItem;
            Window = new InspectorWindow(this);
        }

        public OutlookMailItem Item { get; private set; }

        public InspectorWindow Window { get; private set; }

        public object WordEditor
        {
            get { return Window.Word; }
        }

        public bool IsOpen { get; private set; } = true;

        public OlObjectClass Class
        {
            get { return OlObjectClass.olInspector; }
        }

        public object Parent
        {
            get { return Application; }
        }

        public object CurrentItem
        {
            get { return _currentItem ?? Item; }
        }

        public string Caption
        {
            get { return Window.Text; }
        }

        /// <summary>
        /// The stand-in edits plain text.
        /// </summary>
        public OlEditorType EditorType
        {
            get { return OlEditorType.olEditorText; }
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

        IApplication IInspector.Application
        {
            get { return Application; }
        }

        INameSpace IInspector.Session
        {
            get { return Session; }
        }

        public bool IsWordMail()
        {
            return false;
        }

        public void Display(object modal)
        {
            if (modal is bool && (bool)modal)
            {
                Window.ShowDialog();
            }
            else
            {
                Window.Show();
            }
        }

        public void Activate()
        {
            Window.Show();
            Window.Activate();
        }

        /// <summary>
        /// Closes the window; olSave saves the item first.
        /// </summary>
        public void Close(OlInspectorClose saveMode)
        {
            if (saveMode == OlInspectorClose.olSave)
            {
                Window.SaveEdits();
                Item.Save();
            }
            Window.Close();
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

        internal void RaiseActivate()
        {
            Application.SetActiveWindow(this);
            _connectionPoints.Raise(ClientEvents.InspectorEvents, ClientEvents.Activate);
        }

        internal void RaiseDeactivate()
        {
            _connectionPoints.Raise(ClientEvents.InspectorEvents, ClientEvents.Deactivate);
        }

        internal void CloseWindow()
        {
            if (!IsOpen)
            {
                return;
            }
            _connectionPoints.Raise(ClientEvents.InspectorEvents, ClientEvents.Close);
            IsOpen = false;
            Application.WindowClosed();
        }
    }
}
