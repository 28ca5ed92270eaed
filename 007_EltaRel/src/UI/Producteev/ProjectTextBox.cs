/*
 * Implements a single-choice project picker inside a lightweight container. A borderless WinForms
 * text box sits on the parent control, and focusing it or typing opens an auto-complete drop-down
 * fed by the provider's task service. Picking a result replaces the text with an item child and
 * makes the box read-only. The search handler calls OnSearch with each query, and the provider's
 * callback feeds HandleSearchResults. Clearing the item by its change action, by Backspace at the
 * start, or by a click when editing on click is enabled remembers it in _previousSelected, and
 * losing focus without a new pick restores it. An info label replaces the text box when nothing is
 * focused, typed or selected.
 */
using System; using System.Collections.Generic; using System.Drawing; using System.Windows.Forms; using CommonUI; using CommonUI.AutoComplete; using CommonUI.LightUi; using CommonUI.Misc; using SolvaTra.Common.Context; using SolvaTra.Common.Enums; using SolvaTra.Common.Interfaces; using SolvaTra.Common.Objects.Producteev; using SolvaTra.Common.Strings; using SolvaTra.Common.Utilities; using SolvaTra.Common.Win32; using SolvaTra.Providers.Producteev;

namespace EltaRel.UI.Producteev {
    public sealed class ProjectTextBox : LightContainer {
        /// <summary>
        /// DPI-scaled margin used as the left inset and subtracted twice from available widths.
        /// </summary>
        private static readonly int _itemsPadding = HiDpiUtils.ScaleValue(2);
        private readonly ExtendedTextBox _textBox;
        private readonly LightLabel _infoLabel;
        /// <summary>
        /// The displayed selection, or null when nothing is chosen; Item and the layout read it.
        /// </summary>
        private ProducteevItemInTextBox _selectedSingularItem;
        /// <summary>
        /// Set only by ClearItemUntilLostFocus and reset by ClearItems and AddItemInner; the
        /// lost-focus handler puts it back as the selection.
        /// </summary>
        private ProducteevObjectBase _previousSelected;
        private readonly ItemsSearchHandler<ProducteevProject> _searchHandler;
        /// <summary>
        /// Created on demand by InitiateSearch; the lost-focus handler disposes it and sets it to
        /// null.
        /// </summary>
        private AutoCompleteItemsDropDown _dropDown;
        public ProjectTextBox(Control parent)
            : base(parent, true, false) {
            // Passed together with 1 to both provider project queries in OnSearch.
            ResultsLimit = 12;
            BackColor = Color.White;
            _infoLabel = new LightLabel(null, RenderUtils.Segoe8, Color.Gray, false) { Visible = false };
            AddChildControl(_infoLabel);
            _textBox = new ExtendedTextBox {
                BackColor = Color.White,
                BorderStyle = BorderStyle.None,
                MinimumSize = new Size(10, RenderUtils.Segoe8.Height),
                Width = 10,
                Font = RenderUtils.Segoe8
            };
            _textBox.TextChanged += OnTextBoxTextChanged;
            _textBox.GotFocus += OnTextBoxGotFocus;
            _textBox.KeyDown += OnTextBoxKeyDown;
            _textBox.LostFocus += OnTextBoxLostFocus;
            _textBox.Click += OnTextBoxClick;
            // The text box is a real control on the parent rather than a light child, so
            // LayoutTextBox must position it by hand.
            parent.Controls.Add(_textBox);
            // SearchItems triggers OnSearch, and the provider callback reaches HandleSearchResults
            // through SearchCompleted.
            _searchHandler = new ItemsSearchHandler<ProducteevProject> {
                OnSearch = OnSearch,
                OnSearchCompleted = HandleSearchResults
            };
        }
        public ProducteevProvider Provider { get; set; }
        public Font Font {
            get { return _textBox.Font; }
            set { _textBox.Font = value; }
        }
        private bool _useParentControlForPopup;
        public bool UseParentControlForPopup {
            get { return _useParentControlForPopup; }
            set { _useParentControlForPopup = value; }
        }
        private bool _onlyRaiseItemChangedOnSelect;
        public bool OnlyRaiseItemChangedOnSelect {
            get { return _onlyRaiseItemChangedOnSelect; }
            set { _onlyRaiseItemChangedOnSelect = value; }
        }
        public bool EnableEditingOnClick { get; set; }
        public int ResultsLimit { get; set; }
        public string InfoText {
            get { return _infoLabel.Text; }
            set {
                // Reuses the lost-focus path so the label shows or hides at once; that path also
                // closes the drop-down unless it is the active window, and restores any remembered
                // item.
                _infoLabel.Text = value; OnTextBoxLostFocus(null, null);
            }
        }
        public ProducteevProject Item {
            // Null when no item is shown; otherwise the shown item cast to a project.
            get { return _selectedSingularItem != null ? (ProducteevProject)_selectedSingularItem.ProducteevItem : null; }
        }
        public event Action<ProducteevObjectBase> ItemsChanged;
        public int TabIndex {
            get { return _textBox.TabIndex; }
            set { _textBox.TabIndex = value; }
        }
        public event KeyEventHandler TextboxKeyDown;
        public Rectangle PopupRectangle {
            // Empty whenever the drop-down is missing or hidden.
            get { return _dropDown != null && _dropDown.Visible ? _dropDown.Rectangle : Rectangle.Empty; }
        }
        public void Focus() {
            _textBox.Focus();
        }
        /// <summary>
        /// Called when an entry is picked in the drop-down. With OnlyRaiseItemChangedOnSelect set,
        /// subscribers are told but nothing is displayed and the text box stays editable.
        /// </summary>
        public void Add(ProducteevObjectBase item) {
            if (_onlyRaiseItemChangedOnSelect) {
                if (ItemsChanged != null) ItemsChanged(item);
            } else {
                AddItemInner(item);
                if (ItemsChanged != null) ItemsChanged(item);
                PerformLayout();
                InvalidateUi(true);
            }
        }
        public void ClearItems() {
            // Also forgets any remembered item and unlocks the text box. If the box has focus, a
            // new search opens the list straight away.
            _selectedSingularItem.SafeDispose();
            _selectedSingularItem = null;
            _previousSelected = null;
            _textBox.ReadOnly = false;
            PerformLayout();
            InvalidateUi(true);
            GetParentControl().Cursor = Cursors.Default;
            if (ItemsChanged != null) ItemsChanged(null);
            if (_textBox.Focused)
                InitiateSearch();
        }
        public void ClearText() {
            _textBox.Clear();
        }
        public override bool Enabled {
            get { return base.Enabled; }
            set {
                base.Enabled = value; _textBox.Enabled = value;
                // The text box is a separate control, so Enabled has to be pushed to it and to the
                // item child explicitly.
                if (_selectedSingularItem != null) _selectedSingularItem.Enabled = value;
            }
        }
        private void OnTextBoxGotFocus(object sender, EventArgs e) {
            // InitiateSearch returns early here when there is no provider or it is disconnected.
            InitiateSearch();
            _infoLabel.Visible = false;
            InvalidateUi(true);
            _textBox.Focus();
        }
        private void OnTextBoxLostFocus(object sender, EventArgs e) {
            // The drop-down is its own window. When it becomes active, for example when a list
            // entry is clicked, focus leaves the text box, and the drop-down must stay open for
            // the pick to arrive.
            var activeWindow = User32.GetActiveWindow();
            if (_dropDown == null || _dropDown.IsDisposed || activeWindow != _dropDown.Handle) {
                _dropDown.SafeDispose();
                _dropDown = null;
                if (_previousSelected != null) {
                    // Restores the remembered item without pulling focus back, then raises
                    // ItemsChanged with null and relayouts.
                    AddItemInner(_previousSelected, false);
                    if (ItemsChanged != null) ItemsChanged(null);
                    PerformLayout();
                    InvalidateUi(true);
                } else {
                    // With nothing to restore, a relayout is needed only when the info label
                    // should now appear.
                    if (ShouldShowInfo()) {
                        PerformLayout();
                        InvalidateUi(true);
                    }
                }
            }
        }
        private void OnTextBoxTextChanged(object sender, EventArgs e) {
            // Sizes the box to its text plus 10 px, capped at the container width. For example,
            // text measuring 83.6 px gives 93, and with Width 80 the result is 80.
            using (var g = GetParentControl().CreateGraphics()) {
                var text = _textBox.Text;
                var textSize = g.MeasureString(text, _textBox.Font);
                _textBox.Width = Math.Min((int)textSize.Width + 10, Width);
                // Moving the caret to 0 and back keeps its position while making the box
                // reposition its visible text after the resize.
                int prevStart = _textBox.SelectionStart;
                _textBox.SelectionStart = 0;
                _textBox.SelectionStart = prevStart;
            }
            // Passing true skips the provider check, so typing always opens the drop-down;
            // OnSearch still does nothing without a provider.
            InitiateSearch(true);
        }
        private void InitiateSearch(bool isTextChanged = false) {
            if (!isTextChanged) {
                if (Provider == null || Provider.ConnectionState == ConnectionState.Disconnected)
                    return;
            }
            var query = _textBox.Text;
            if (!query.IsNullOrEmpty())
                query = query.Trim();
            // The search runs only when nothing is selected or there is typed text. AddItemInner
            // clears the text after a pick, and the resulting TextChanged comes here with a
            // selection and an empty query, which closes the drop-down.
            if (_selectedSingularItem == null || !query.IsNullOrEmpty()) {
                if (_dropDown == null || _dropDown.IsDisposed)
                    _dropDown = new AutoCompleteItemsDropDown(data => Add((ProducteevObjectBase)data));
                LayoutTextBox();
                // The drop-down is anchored either under the parent control, spanning its width
                // plus 2, or under the text box, spanning this container's width.
                if (_useParentControlForPopup)
                    _dropDown.Show(GetParentControl(), 0, GetParentControl().Height - 1, GetParentControl().Width + 2);
                else
                    _dropDown.Show(_textBox, -1, Height - (_textBox.Top - TopDeep) + 1, Width);
                _searchHandler.SearchItems(query);
            } else if (_dropDown != null && !_dropDown.IsDisposed) {
                _dropDown.Dispose();
            }
        }
        private void OnSearch(SearchData searchData) {
            if (Provider != null) {
                var operationHandle = searchData.OperationHandle;
                // An empty query lists projects, and any other query searches by text. Both pass 1
                // and ResultsLimit and forward the results, ignoring the error argument, to the
                // search handler.
                if (searchData.Query.IsNullOrEmpty())
                    Provider.TaskService.GetProjects(1, ResultsLimit, operationHandle, (results, error) => _searchHandler.SearchCompleted(searchData, results));
                else
                    Provider.TaskService.SearchProject(searchData.Query, 1, ResultsLimit, operationHandle, (results, error) => _searchHandler.SearchCompleted(searchData, results));
            }
        }
        /// <summary>
        /// Does nothing if the drop-down was closed meanwhile. Null items show the
        /// unable-to-retrieve text, an empty array shows the no-results text, and anything else
        /// fills the list.
        /// </summary>
        private void HandleSearchResults(SearchData searchData, ProducteevProject[] items) {
            if (_dropDown != null && !_dropDown.IsDisposed) {
                if (items == null || items.Length == 0) {
                    if (items == null)
                        _dropDown.SetInfoText(GStrings.G_UnableToRetrieve);
                    else
                        _dropDown.SetInfoText(GStrings.G_NoResults);
                } else {
                    if (items.Length == 0)
                        _dropDown.SetInfoText(GStrings.G_RefineSearch);
                    else
                        _dropDown.SetItems(items);
                }
            }
        }
        /// <summary>
        /// Replaces any earlier item child. focusTextBox is false when restoring on lost focus, so
        /// focus is not pulled back. Clearing the text last fires TextChanged, which closes the
        /// drop-down now that a selection exists.
        /// </summary>
        private void AddItemInner(ProducteevObjectBase item, bool focusTextBox = true) {
            _selectedSingularItem.SafeDispose();
            _selectedSingularItem = new ProducteevItemInTextBox(item);
            AddChildControl(_selectedSingularItem);
            _selectedSingularItem.ChangeClicked += (o, args) => ClearItemUntilLostFocus();
            _textBox.ReadOnly = true;
            _previousSelected = null;
            if (focusTextBox)
                _textBox.Focus();
            _textBox.Clear();
        }
        /// <summary>
        /// Either the info label or the item child gets a width limit. The item leaves room for the
        /// text box and both margins: Width 200, text box 10 and padding 2 give the item 186.
        /// </summary>
        protected override void Layout() {
            var width = Width;
            _infoLabel.Visible = ShouldShowInfo();
            if (_infoLabel.Visible) {
                _infoLabel.MaxWidth = width - _itemsPadding * 2;
                _infoLabel.PerformLayout();
            } else if (_selectedSingularItem != null) {
                _selectedSingularItem.MaxWidth = width - _textBox.Width - _itemsPadding * 2;
            }
            _textBox.MaximumSize = new Size(width - _itemsPadding * 2, 0);
            if (ShouldShowInfo()) {
                // Vertically centres the label or the item within the container height, offset by
                // the top padding.
                _infoLabel.Top = (Height - _infoLabel.Height) / 2 + Padding.Top;
                _infoLabel.Left = _itemsPadding;
            } else if (_selectedSingularItem != null) {
                _selectedSingularItem.PerformLayout();
                _selectedSingularItem.Top = (Height - _selectedSingularItem.Height) / 2 + Padding.Top;
                _selectedSingularItem.Left = 0;
            }
            LayoutTextBox();
        }
        /// <summary>
        /// The info text is shown only when the box is unfocused and empty, nothing is selected,
        /// and the info text is set.
        /// </summary>
        private bool ShouldShowInfo() {
            return !_textBox.Focused &&
                    string.IsNullOrEmpty(_textBox.Text) &&
                    _selectedSingularItem == null &&
                    !string.IsNullOrEmpty(_infoLabel.Text);
        }
        private void LayoutTextBox() {
            if (ShouldShowInfo()) {
                // Parks the text box above the visible area instead of hiding it.
                _textBox.Top = -_textBox.Height;
                return;
            }
            // Without an item the box starts after the left edge plus padding; with one it starts
            // 1 px right of the item.
            var rightDeep = LeftDeep + _itemsPadding;
            if (_selectedSingularItem != null)
                rightDeep = _selectedSingularItem.RightDeep;
            _textBox.Top = (Height - _textBox.Height) / 2 + TopDeep + Padding.Top;
            _textBox.Left = rightDeep + 1;
        }
        protected override void PaintBackground(Graphics g, Rectangle clipRectangle) {
            // Re-positions the real text box on each paint so it follows the container's current
            // position.
            base.PaintBackground(g, clipRectangle);
            LayoutTextBox();
        }
        private void OnTextBoxKeyDown(object sender, KeyEventArgs e) {
            // Backspace with the caret at the start and no selection removes the item, which is
            // remembered until focus is lost.
            if (e.KeyCode == Keys.Back && _textBox.SelectionStart == 0 && _textBox.SelectionLength == 0) {
                ClearItemUntilLostFocus();
            } else if (_dropDown != null && !_dropDown.IsDisposed) {
                // The drop-down gets first chance at the key, and Escape is marked handled as
                // well.
                e.Handled = _dropDown.HandleExternalKeyDown(e.KeyCode) || (e.KeyCode & Keys.Escape) == Keys.Escape;
            }
            if (e.KeyCode == Keys.Return)
                CommonUiUtils.FixPingInTextBox(_textBox);
            // Subscribers see the key after the internal handling, with this picker as the sender.
            if (TextboxKeyDown != null)
                TextboxKeyDown(this, e);
        }
        protected override void MouseClick(LightMouseEventArgs e) {
            base.MouseClick(e);
            // A click anywhere on the light area moves focus into the real text box.
            _textBox.Focus();
            if (EnableEditingOnClick)
                ClearItemUntilLostFocus();
        }
        private void OnTextBoxClick(object sender, EventArgs e) {
            if (EnableEditingOnClick)
                ClearItemUntilLostFocus();
        }
        /// <summary>
        /// ClearItems resets _previousSelected, so the item is captured first and stored back
        /// afterwards; reversing this order would lose it.
        /// </summary>
        private void ClearItemUntilLostFocus() {
            if (_selectedSingularItem != null) {
                var prevSelected = _selectedSingularItem.ProducteevItem;
                ClearItems();
                _previousSelected = prevSelected;
            }
        }
        private bool _changedCursor;
        /// <summary>
        /// A Hand cursor is left untouched. Inside the control the cursor becomes an I-beam, and it
        /// is reset to the default only if this control had changed it.
        /// </summary>
        protected override void MouseMove(MouseEventArgs e) {
            base.MouseMove(e);
            if (GetParentControl().Cursor != Cursors.Hand) {
                if (IsMouseInControl(e.Location)) {
                    if (!_changedCursor) {
                        _changedCursor = true;
                    }
                    GetParentControl().Cursor = Cursors.IBeam;
                } else {
                    if (_changedCursor) {
                        _changedCursor = false;
                        GetParentControl().Cursor = Cursors.Default;
                    }
                }
            }
        }
        protected override void MouseLeave() {
            if (_changedCursor) {
                _changedCursor = false;
                GetParentControl().Cursor = Cursors.Default;
            }
        }
    }
}
