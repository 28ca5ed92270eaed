// Stands in for the mail client's windows: the inspector (item) window and its panes.
using System;
using System.Drawing;
using System.Windows.Forms;
using SolvaTra.Common.Win32;
using SolvaTra.Outlook.Common.Interop;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// The window of one item: the ribbon in MsoDockTop, then AfxWndW (content) holding
    /// AfxWndW\#32770 (the header fields) with AfxWndA\_WwB\_WwG (the body editor), as the client at
    /// version 16. An unsent item opens for editing, with a Send button.
    /// </summary>
    public sealed class InspectorWindow : Form
    {
        private const int RibbonHeight = 110;
        private const int HeaderHeight = 84;

        private readonly OutlookInspector _inspector;
        private readonly PaneWindow _topDock = new PaneWindow("MsoCommandBarDock", "MsoDockTop");
        private readonly PaneWindow _content = new PaneWindow("AfxWndW", string.Empty);
        private readonly PaneWindow _document = new PaneWindow("AfxWndW", string.Empty);
        private readonly PaneWindow _dialog = new PaneWindow("#32770", string.Empty);
        private readonly PaneWindow _editor = new PaneWindow("AfxWndA", string.Empty);
        private readonly PaneWindow _wordBorder = new PaneWindow("_WwB", string.Empty) { Dock = DockStyle.Fill };
        private readonly TextBox _to = new TextBox();
        private readonly TextBox _subject = new TextBox();
        private readonly Label _attachments = new Label { Location = new Point(8, 60), Size = new Size(662, 20) };
        private readonly TextBox _body = new WordEditorBox { Dock = DockStyle.Fill, Multiline = true, ScrollBars = ScrollBars.Vertical };
        private bool _compose;
        private string _shownTo;
        private string _shownSubject;
        private string _shownBody;

        internal InspectorWindow(OutlookInspector inspector)
        {
            _inspector = inspector;
            OutlookMailItem item = inspector.Item;
            _compose = !item.Sent || string.IsNullOrEmpty(item.EntryID);
            Text = (string.IsNullOrEmpty(item.Subject) ? "Untitled" : item.Subject) + (_compose ? " - Message" : " - Message (Read)");
            ClientSize = new Size(800, 600);

            Ribbon = new RibbonBar(inspector.Application, _compose ? RibbonBar.ComposeRibbonId : RibbonBar.ReadRibbonId, inspector) { Dock = DockStyle.Fill };
            if (_compose && !(inspector.CurrentItem is OutlookPostItem) && !(inspector.CurrentItem is OutlookAppointmentItem))
            {
                Ribbon.AddClientButton("Send", (s, e) => Send());
            }
            _topDock.Controls.Add(Ribbon);

            ShowItem();
            _to.ReadOnly = _subject.ReadOnly = _body.ReadOnly = !_compose;
            _dialog.Controls.Add(new Label { Text = "To:", Location = new Point(8, 8), Width = 60 });
            _dialog.Controls.Add(new Label { Text = "Subject:", Location = new Point(8, 34), Width = 60 });
            _to.SetBounds(70, 5, 600, 22);
            _subject.SetBounds(70, 31, 600, 22);
            _dialog.Controls.Add(_to);
            _dialog.Controls.Add(_subject);
            _dialog.Controls.Add(_attachments);
            _wordBorder.Controls.Add(_body);
            _editor.Controls.Add(_wordBorder);
            Word = new WordDocument(_body);
            _dialog.Controls.Add(_editor);
            _document.Controls.Add(_dialog);
            _content.Controls.Add(_document);
            Controls.Add(_topDock);
            Controls.Add(_content);

            Activated += (s, e) => _inspector.RaiseActivate();
            Deactivate += (s, e) => _inspector.RaiseDeactivate();
            EventHandler itemChanged = (s, e) => BeginInvoke((Action)ShowItem);
            item.Changed += itemChanged;
            FormClosed += (s, e) => item.Changed -= itemChanged;
            FormClosed += (s, e) => _inspector.CloseWindow(true);
            // A window destroyed from outside (xdotool windowclose under a bare X server) closes the inspector
            // instead of coming back, with its ribbon loaded again, when the add-in next touches it.
            HandleDestroyed += (s, e) => { if (!RecreatingHandle && !Disposing) { _inspector.CloseWindow(true); Dispose(); } };
            Load += (s, e) => Ribbon.Load();

            CreateHandle();
            LayoutFrame();
        }

        public RibbonBar Ribbon { get; private set; }

        /// <summary>
        /// The body editor as a Word document.
        /// </summary>
        public WordDocument Word { get; private set; }

        public void LayoutFrame()
        {
            Size size = ClientSize;
            int contentHeight = Math.Max(size.Height - RibbonHeight, 0);
            Place(_topDock, 0, 0, size.Width, RibbonHeight);
            Place(_content, 0, RibbonHeight, size.Width, contentHeight);
            Place(_document, 0, 0, size.Width, contentHeight);
            Place(_dialog, 0, 0, size.Width, contentHeight);
            Place(_editor, 0, HeaderHeight, size.Width, Math.Max(contentHeight - HeaderHeight, 0));
        }

        /// <summary>
        /// Shows the item's fields and the names of its attachments; changes made by code show up here
        /// without dropping what the user typed into the other fields.
        /// </summary>
        private void ShowItem()
        {
            if (IsDisposed)
            {
                return;
            }
            OutlookMailItem item = _inspector.Item;
            Show(_to, item.To, ref _shownTo);
            Show(_subject, item.Subject, ref _shownSubject);
            Show(_body, item.Body, ref _shownBody);
            IAttachments attachments = item.Attachments;
            var names = new string[attachments.Count];
            for (int i = 0; i < names.Length; i++)
            {
                names[i] = attachments[i + 1].DisplayName;
            }
            _attachments.Text = names.Length == 0 ? string.Empty : "Attached: " + string.Join("; ", names);
        }

        private static void Show(TextBox box, string value, ref string shown)
        {
            if (value != shown)
            {
                box.Text = shown = value;
            }
        }

        /// <summary>
        /// Lets the user edit the item the window shows read-only.
        /// </summary>
        internal void Edit()
        {
            _compose = true;
            _to.ReadOnly = _subject.ReadOnly = _body.ReadOnly = false;
        }

        /// <summary>
        /// Writes the fields the user changed to the item.
        /// </summary>
        internal void SaveEdits()
        {
            if (_compose)
            {
                ShowItem();
                if (_to.Text != _shownTo)
                {
                    _inspector.Item.To = _shownTo = _to.Text;
                }
                if (_subject.Text != _shownSubject)
                {
                    _inspector.Item.Subject = _shownSubject = _subject.Text;
                }
                if (_body.Text != _shownBody)
                {
                    _inspector.Item.Body = _shownBody = _body.Text;
                }
                if (Word.Links.Count > 0)
                {
                    // The links of the Word editor live in the HTML body.
                    _inspector.Item.HTMLBody = Word.ToHtml();
                    _shownBody = _inspector.Item.Body;
                }
            }
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (IsHandleCreated)
            {
                LayoutFrame();
            }
        }

        private static void Place(Control pane, int x, int y, int width, int height)
        {
            User32.SetWindowPos(pane.Handle, IntPtr.Zero, x, y, width, height, User32.SWP_NOZORDER | User32.SWP_NOACTIVATE);
        }

        private void Send()
        {
            SaveEdits();
            if (_inspector.Item.Send())
            {
                Close();
            }
        }
    }
}
