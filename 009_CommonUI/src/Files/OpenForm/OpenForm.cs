/*
 * Searches files across every connected account and lists them for choosing. Typing restarts a 300
 * ms timer whose tick runs Search, and Load runs one empty search. Search clears the list and
 * queries each provider; each callback keeps only documents and posts them back to the UI thread.
 * A serial number tags each search so that results from an older query are dropped instead of
 * mixing into the current list. Each row carries a MinevioMiniDocumentMetadata in its Tag, which
 * SelectedDocuments reads after the dialog closes with OK.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using SolvaTra.Common.Context;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Objects.SearchResults;

namespace CommonUI.Files.OpenForm
{
    /// <summary>
    /// Picks a file published at the connected accounts: typing searches their files (all of them for
    /// an empty query); the button (or a double click) accepts the selected one as SelectedDocument.
    /// </summary>
    [System.ComponentModel.DesignerCategory("")]
    public class OpenForm : Form
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly TextBox _searchTextBox;
        private readonly ListView _filesList;
        private readonly Button _openButton;
        private readonly Timer _searchDelay;
        /// <summary>
        /// Incremented by every Search; only callbacks whose captured value still equals it may add
        /// rows.
        /// </summary>
        private int _searchSerial;

        public OpenForm(bool multiSelect)
        {
            Text = CommonUiUtils.GetProductName();
            Font = RenderUtils.Segoe9;
            ClientSize = HiDpiUtils.ScaleValue(new Size(480, 360));
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            _searchTextBox = new TextBox { Dock = DockStyle.Top };
            // Stop then Start restarts the delay, so a search runs only after 300 ms without
            // typing.
            _searchTextBox.TextChanged += (s, e) =>
            {
                _searchDelay.Stop();
                _searchDelay.Start();
            };
            _filesList = new ListView { Dock = DockStyle.Fill, View = View.Details, FullRowSelect = true, MultiSelect = multiSelect, HideSelection = false };
            _filesList.Columns.Add("Name", HiDpiUtils.ScaleValue(260));
            _filesList.Columns.Add("Account", HiDpiUtils.ScaleValue(110));
            _filesList.Columns.Add("Date", HiDpiUtils.ScaleValue(90));
            // Open is enabled only while a row is selected.
            _filesList.SelectedIndexChanged += (s, e) => _openButton.Enabled = _filesList.SelectedItems.Count > 0;
            _filesList.DoubleClick += (s, e) => Accept();
            _openButton = new Button { Text = "Open", Enabled = false, AutoSize = true };
            _openButton.Click += (s, e) => Accept();
            var cancelButton = new Button { Text = "Cancel", AutoSize = true, DialogResult = DialogResult.Cancel };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            buttons.Controls.Add(cancelButton);
            buttons.Controls.Add(_openButton);
            // The fill control is added first so it is laid out last, after the docked search box
            // and buttons have taken their edges.
            Controls.Add(_filesList);
            Controls.Add(_searchTextBox);
            Controls.Add(buttons);
            CancelButton = cancelButton;
            _searchDelay = new Timer { Interval = 300 };
            _searchDelay.Tick += (s, e) =>
            {
                _searchDelay.Stop();
                Search(_searchTextBox.Text.Trim());
            };
            // Runs once when the form is first shown, before any typing.
            Load += (s, e) => Search(string.Empty);
        }

        public string ButtonText
        {
            get { return _openButton.Text; }
            set { _openButton.Text = value; }
        }

        public MinevioMiniDocumentMetadata SelectedDocument
        {
            // The first selected row, or null when there is none.
            get { return SelectedDocuments.FirstOrDefault(); }
        }

        public MinevioMiniDocumentMetadata[] SelectedDocuments
        {
            get { return _filesList.SelectedItems.Cast<ListViewItem>().Select(i => (MinevioMiniDocumentMetadata)i.Tag).ToArray(); }
        }

        private void Accept()
        {
            if (_filesList.SelectedItems.Count > 0)
            {
                // Setting DialogResult closes the modal form; with no selection a double click
                // does nothing.
                DialogResult = DialogResult.OK;
            }
        }

        private void Search(string query)
        {
            // Captured for this search; callbacks compare it after returning to the UI thread.
            var serial = ++_searchSerial;
            _filesList.Items.Clear();
            var manager = SolvaTraContext.Context != null ? SolvaTraContext.Context.ProvidersManager : null;
            // Without a context the list stays empty and no requests are made.
            if (manager == null)
            {
                return;
            }
            foreach (var provider in manager.GetProviders())
            {
                // Each callback uses current to log its errors and to fill the Account column.
                var current = provider;
                // Asks each account for up to 100 results, starting at the first.
                current.SearchService.SearchContent(query, 100, 0, false, (results, hasMore, ex) =>
                {
                    if (ex != null)
                    {
                        _log.Warn("File search failed at " + current.UniqueId, ex);
                        // A failing account is only logged; results from the other accounts still
                        // appear.
                        return;
                    }
                    // Filtered on the calling thread, keeping only document results.
                    var files = (results ?? new SearchResultItem[0]).OfType<MinevioSearchResultItem>().Where(r => r.ItemType == MinevioObjectTypes.Document).ToList();
                    this.InvokeActionAsync(() =>
                    {
                        // A newer Search has already cleared the list and raised the serial, so
                        // this stale batch is dropped.
                        if (serial == _searchSerial)
                        {
                            AddFiles(current, files);
                        }
                    });
                });
            }
        }

        private void AddFiles(IMinevioServiceProvider provider, IEnumerable<MinevioSearchResultItem> files)
        {
            foreach (var file in files)
            {
                // The result's own provider id wins over the account searched, and the name falls
                // back to Title when FileName is null. The item id is written with invariant
                // formatting.
                var document = new MinevioMiniDocumentMetadata(file.ProviderUniqueId ?? provider.UniqueId, file.ItemId.ToString(System.Globalization.CultureInfo.InvariantCulture), file.FileName ?? file.Title);
                // The values fill the Name, Account and Date columns; the Tag is what
                // SelectedDocuments returns.
                var item = new ListViewItem(new[] { file.Title, provider.DisplayName, file.Time.ToNiceDateString() }) { Tag = document };
                _filesList.Items.Add(item);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The timer is not in Controls, so it is disposed here.
                _searchDelay.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
