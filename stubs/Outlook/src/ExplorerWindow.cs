// Stands in for the mail client's windows: the explorer (main) window and its panes.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using SolvaTra.Common.Win32;
using SolvatraRedLib;

namespace SolvaTra.Stubs.Outlook
{
    /// <summary>
    /// The explorer window. Its panes carry the window classes, titles and ids of the client at
    /// version 16: MsoDockTop (ribbon), FolderBar\NUIDocumentWindow (folder name and search box),
    /// MsoDockRight (task panes), rctrl_renwnd32 holding OutlookGrid "Table View" 0x1260 (the
    /// item list) and AfxWndW\AfxWndW (the reading pane). Panes are placed with SetWindowPos when
    /// the window resizes, so a subclassed pane sees the move as it would from the client.
    /// </summary>
    public sealed class ExplorerWindow : Form
    {
        private const int RibbonHeight = 110;
        private const int NavigationWidth = 200;
        private const int FolderBarHeight = 30;
        private const int HiddenTag = 0x10F4000B;

        private readonly OutlookExplorer _explorer;
        private readonly PaneWindow _topDock = new PaneWindow("MsoCommandBarDock", "MsoDockTop");
        private readonly PaneWindow _navigation = new PaneWindow("NetUINativeHWNDHost", "Navigation Pane");
        private readonly PaneWindow _folderBar = new PaneWindow("FolderBar", "FolderBar");
        private readonly PaneWindow _searchHost = new PaneWindow("NUIDocumentWindow", "NUIDocumentWindow");
        private readonly PaneWindow _rightDock = new PaneWindow("MsoCommandBarDock", "MsoDockRight");
        private readonly PaneWindow _main = new PaneWindow("rctrl_renwnd32", string.Empty);
        private readonly PaneWindow _grid = new PaneWindow("OutlookGrid", "Table View", 0x1260);
        private readonly PaneWindow _readingPane = new PaneWindow("AfxWndW", string.Empty);
        private readonly PaneWindow _readingContent = new PaneWindow("AfxWndW", string.Empty) { Dock = DockStyle.Fill };
        private readonly TreeView _folders = new TreeView { Dock = DockStyle.Fill, HideSelection = false };
        private readonly ListView _items = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, HideSelection = false };
        private readonly TextBox _reading = new TextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, BackColor = Color.White };
        private readonly Label _folderName = new Label { Dock = DockStyle.Left, Width = 200, TextAlign = ContentAlignment.MiddleLeft, Font = new Font(FontFamily.GenericSansSerif, 10f, FontStyle.Bold) };
        private readonly TextBox _search = new TextBox { Dock = DockStyle.Fill };
        private bool _readingPaneVisible = true;
        private bool _switching;

        internal ExplorerWindow(OutlookExplorer explorer)
        {
            _explorer = explorer;
            Text = "Outlook";
            ClientSize = new Size(1100, 700);
            StartPosition = FormStartPosition.Manual;
            Location = new Point(20, 20);

            Ribbon = new RibbonBar(explorer.Application, RibbonBar.ExplorerRibbonId, explorer) { Dock = DockStyle.Fill };
            _topDock.Controls.Add(Ribbon);
            _navigation.Controls.Add(_folders);
            _searchHost.Controls.Add(_search);
            _searchHost.Controls.Add(_folderName);
            _folderBar.Controls.Add(_searchHost);
            _items.Columns.Add("From", 180);
            _items.Columns.Add("Subject", 300);
            _items.Columns.Add("Received", 140);
            _grid.Controls.Add(_items);
            _readingContent.Controls.Add(_reading);
            _readingPane.Controls.Add(_readingContent);
            _main.Controls.Add(_readingPane);
            _main.Controls.Add(_grid);
            Controls.AddRange(new Control[] { _topDock, _navigation, _folderBar, _rightDock, _main });

            _folders.AfterSelect += OnFolderSelected;
            _items.SelectedIndexChanged += (s, e) => OnSelectionChanged();
            _items.DoubleClick += (s, e) => OpenSelected();
            _search.KeyDown += OnSearchKeyDown;
            _main.Resize += (s, e) => LayoutMain();
            Activated += (s, e) => _explorer.RaiseActivate();
            Deactivate += (s, e) => _explorer.RaiseDeactivate();
            FormClosed += (s, e) => _explorer.CloseWindow(true);
            Load += (s, e) => Ribbon.Load();

            CreateHandle();
            LoadFolders();
            ShowFolder();
            LayoutFrame();
        }

        public RibbonBar Ribbon { get; private set; }

        public ListView ItemList
        {
            get { return _items; }
        }

        public IEnumerable<object> SelectedItems
        {
            get { return _items.SelectedItems.Cast<ListViewItem>().Select(i => i.Tag); }
        }

        public bool ReadingPaneVisible
        {
            get { return _readingPaneVisible; }
            set
            {
                _readingPaneVisible = value;
                LayoutMain();
            }
        }

        /// <summary>
        /// Fills the item list from the current folder (only items matching the query, if any).
        /// </summary>
        public void ShowItems(string query)
        {
            var folder = (OutlookFolder)_explorer.CurrentFolder;
            _items.BeginUpdate();
            _items.Items.Clear();
            RDOItems items = folder.Rdo.Items;
            for (int i = 1; i <= items.Count; i++)
            {
                RDOMail mail = items[i];
                if (!string.IsNullOrEmpty(query) && !Matches(mail, query))
                {
                    continue;
                }
                var row = new ListViewItem(new[] { mail.SenderName ?? string.Empty, mail.Subject ?? string.Empty, mail.ReceivedTime.ToString("g") })
                {
                    Tag = OutlookItem.Wrap(_explorer.Application, mail)
                };
                _items.Items.Add(row);
            }
            _items.EndUpdate();
            ShowReadingPane();
        }

        /// <summary>
        /// Places the panes in the window, as the client does when its frame resizes.
        /// </summary>
        public void LayoutFrame()
        {
            // The ribbon, navigation pane and folder bar get fixed sizes here, 110 pixels high,
            // 200 wide and 30 high. In the client the user can collapse the ribbon and drag the
            // navigation pane's width.
            Size size = ClientSize;
            int body = Math.Max(size.Height - RibbonHeight, 0);
            int rightWidth = _explorer.Application.TaskPaneFactory.GetDockWidth(_explorer);
            int centerWidth = Math.Max(size.Width - NavigationWidth - rightWidth, 0);
            Place(_topDock, 0, 0, size.Width, RibbonHeight);
            Place(_navigation, 0, RibbonHeight, NavigationWidth, body);
            Place(_folderBar, NavigationWidth, RibbonHeight, centerWidth, FolderBarHeight);
            Place(_searchHost, 0, 0, centerWidth, FolderBarHeight);
            Place(_rightDock, size.Width - rightWidth, RibbonHeight, rightWidth, body);
            Place(_main, NavigationWidth, RibbonHeight + FolderBarHeight, centerWidth, Math.Max(body - FolderBarHeight, 0));
            LayoutMain();
        }

        internal PaneWindow RightDock
        {
            get { return _rightDock; }
        }

        internal void ShowFolder()
        {
            var folder = (OutlookFolder)_explorer.CurrentFolder;
            Text = folder.Name + " - Outlook";
            _folderName.Text = folder.Name;
            _search.Text = string.Empty;
            SelectFolderNode(folder.EntryID);
            ShowItems(null);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            if (IsHandleCreated)
            {
                LayoutFrame();
            }
        }

        private void LayoutMain()
        {
            Size size = _main.ClientSize;
            // The list always takes 45 percent of the width while the reading pane shows, for
            // example 450 of 1000 pixels. The client lets the user drag that border and put the
            // reading pane below the list.
            int gridWidth = _readingPaneVisible ? size.Width * 45 / 100 : size.Width;
            Place(_grid, 0, 0, gridWidth, size.Height);
            Place(_readingPane, gridWidth, 0, size.Width - gridWidth, size.Height);
            _readingPane.Visible = _readingPaneVisible;
        }

        private static void Place(Control pane, int x, int y, int width, int height)
        {
            User32.SetWindowPos(pane.Handle, IntPtr.Zero, x, y, width, height, User32.SWP_NOZORDER | User32.SWP_NOACTIVATE);
        }

        /// <summary>
        /// Search is a plain case-insensitive substring test over subject, sender name, sender
        /// address and plain-text body. A query written in the client's instant-search syntax, such
        /// as from:name, is matched here literally, as text.
        /// </summary>
        private static bool Matches(RDOMail mail, string query)
        {
            return new[] { mail.Subject, mail.SenderName, mail.SenderEmailAddress, mail.Body }
                .Any(text => text != null && text.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        /// <summary>
        /// The tree is filled once, from the constructor, so a folder added or removed later does
        /// not appear. The client's folder pane updates when that happens.
        /// </summary>
        private void LoadFolders()
        {
            _folders.Nodes.Clear();
            RDOStores stores = _explorer.Session.Rdo.Stores;
            for (int i = 1; i <= stores.Count; i++)
            {
                RDOFolder root = stores[i].IPMRootFolder;
                TreeNode node = AddFolderNode(_folders.Nodes, root);
                node.Expand();
            }
        }

        private TreeNode AddFolderNode(TreeNodeCollection nodes, RDOFolder folder)
        {
            var node = nodes.Add(folder.Name);
            node.Tag = folder.EntryID;
            RDOFolders children = folder.Folders;
            for (int i = 1; i <= children.Count; i++)
            {
                RDOFolder child = children[i];
                if (!Convert.ToBoolean(child.Fields[HiddenTag] ?? false))
                {
                    AddFolderNode(node.Nodes, child);
                }
            }
            return node;
        }

        private void SelectFolderNode(string entryId)
        {
            TreeNode node = FindNode(_folders.Nodes, entryId);
            if (node != null && _folders.SelectedNode != node)
            {
                _switching = true;
                _folders.SelectedNode = node;
                _switching = false;
            }
        }

        private static TreeNode FindNode(TreeNodeCollection nodes, string entryId)
        {
            foreach (TreeNode node in nodes)
            {
                if ((string)node.Tag == entryId)
                {
                    return node;
                }
                TreeNode found = FindNode(node.Nodes, entryId);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }

        private void OnFolderSelected(object sender, TreeViewEventArgs e)
        {
            if (_switching || e.Node == null)
            {
                return;
            }
            var entryId = (string)e.Node.Tag;
            if (entryId == _explorer.CurrentFolder.EntryID)
            {
                return;
            }
            var folder = new OutlookFolder(_explorer.Application, _explorer.Session.Rdo.GetFolderFromID(entryId));
            if (!_explorer.SwitchFolder(folder))
            {
                SelectFolderNode(_explorer.CurrentFolder.EntryID);
            }
        }

        private void OnSelectionChanged()
        {
            ShowReadingPane();
            _explorer.RaiseSelectionChange();
        }

        /// <summary>
        /// Only the first selected mail is shown, as plain text under From, To and Subject lines.
        /// The client renders the HTML body and previews other item types too, which give an empty
        /// pane here.
        /// </summary>
        private void ShowReadingPane()
        {
            var backed = SelectedItems.FirstOrDefault() as MailBackedItem;
            var item = backed != null ? backed.Mail : SelectedItems.FirstOrDefault() as OutlookMailItem;
            _reading.Text = item == null
                ? string.Empty
                : "From: " + item.SenderName + " <" + item.SenderEmailAddress + ">\r\nTo: " + item.To + "\r\nSubject: " + item.Subject + "\r\n\r\n" + item.Body;
        }

        private void OpenSelected()
        {
            var item = SelectedItems.FirstOrDefault() as OutlookMailItem;
            if (item != null)
            {
                item.Display(false);
            }
            var backed = SelectedItems.FirstOrDefault() as MailBackedItem;
            if (backed != null)
            {
                backed.Display(false);
            }
        }

        private void OnSearchKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                _explorer.Search(_search.Text, SolvaTra.Outlook.Common.Interop.OlSearchScope.olSearchScopeCurrentFolder);
                e.SuppressKeyPress = true;
            }
            else if (e.KeyCode == Keys.Escape)
            {
                _explorer.ClearSearch();
            }
        }
    }
}
