/*
 * Keeps task text on one line and offers autocomplete suggestions when a trigger character (+, #,
 * *, !, @) is typed at the start of a word. Each text change goes through ShowHidePopup, which
 * picks the query, then InitiateSearch, which opens the dropdown and passes the query to the
 * search handler. OnSearch asks the provider for suggestions in the current project, and
 * HandleSearchResults fills the dropdown. _lastSearchStartIdx marks where the active token starts,
 * and it is reset to -1 when the dropdown closes or an item is inserted. No suggestions appear
 * until Provider and Project are set.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using SolvaTra.Providers.Producteev;
using SolvaTra.Common.Objects.Producteev;
using SolvaTra.Common.Utilities;
using CommonUI.LightUi;

namespace EltaRel.UI.Producteev {
    internal sealed class CreateTaskTextBox : LightTextBox {

        public CreateTaskTextBox(bool showInstructions = false) {
            Init(showInstructions);
        }

        public CreateTaskTextBox(Control control, bool showInstructions = false) : base(control) {
            Init(showInstructions);
        }

        public ProducteevProvider Provider {
            get;
            set;
        }

        public ProducteevProject Project {
            get;
            set;
        }

        public Rectangle PopupRectangle {
            get {
                // Returns Rectangle.Empty when the dropdown was never created or is hidden.
                if (_dropDown != null && _dropDown.Visible) return _dropDown.Rectangle;
                else return Rectangle.Empty;
            }
        }

        public override Padding TextboxPadding {
            get {
                // Widens the right padding by the icon's width so typed text stops short of the
                // question icon.
                if (_instructionsIcon != null) return new Padding(_textboxPadding.Left, _textboxPadding.Top, _textboxPadding.Right + _instructionsIcon.Width, _textboxPadding.Bottom);
                else return base.TextboxPadding;
            }
        }

        /// <summary>
        /// A character in this set starts a token only when it is the first character or follows
        /// whitespace.
        /// </summary>
        private static readonly char[] _searchCharacters = new char[] { '+', '#', '*', '!', '@' };

        private LightImage _instructionsIcon;

        private CommonUI.AutoComplete.ItemsSearchHandler<ProducteevObjectBase> _searchHandler;
        private CommonUI.AutoComplete.AutoCompleteItemsDropDown _dropDown;

        /// <summary>
        /// Index of the trigger character of the token being completed; -1 means there is no active
        /// token.
        /// </summary>
        private int _lastSearchStartIdx = -1;

        #region UI Creation

        private void Init(bool showInstructions) {
            _searchHandler = new CommonUI.AutoComplete.ItemsSearchHandler<ProducteevObjectBase>();
            // The handler calls OnSearch to start a lookup and HandleSearchResults when
            // SearchCompleted reports back.
            _searchHandler.OnSearch = OnSearch;
            _searchHandler.OnSearchCompleted = HandleSearchResults;

            if (showInstructions) {
                _instructionsIcon = new LightImage(CommonUI.GalleryImages.Common13Images.Question, false);
                _instructionsIcon.TooltipText = SolvaTra.Outlook.Common.Strings.OStrings.O_Producteev_CreateTask_Form_InstructionsTooltip;
                _instructionsIcon.Cursor = Cursors.Default;
                AddChildControl(_instructionsIcon);
            }
        }

        protected override void Layout() {
            if (_instructionsIcon != null) {
                _instructionsIcon.Left = Width - _instructionsIcon.Width - CommonUI.HiDpiUtils.ScaleValue(3);
                // Centres the icon vertically on the inner textbox and offsets it by the current
                // scroll.
                _instructionsIcon.Top = _textbox.Top - TopDeepScroll + (_textbox.Height - _instructionsIcon.Height) / 2;
            }

            base.Layout();
        }

        #endregion UI Creation
        /// <summary>
        /// Called when text changed. Replaces line breaks with spaces and updates the suggestions popup.
        /// </summary>
        protected override void OnTextChanged() {
            string ts = _textbox.Text;
            if (ts.IndexOf(Environment.NewLine, StringComparison.Ordinal) > -1) {
                // The caret is recomputed from the text before it, because each newline collapses
                // to one space: "ab\r\ncd" with the caret at 6 becomes "ab cd" with the caret at
                // 5.
                int caret = ts.Substring(0, _textbox.SelectionStart).Replace(Environment.NewLine, " ").Length;
                _textbox.Text = ts.Replace(Environment.NewLine, " ");
                _textbox.SelectionStart = caret;
            }
            ShowHidePopup();
        }

        private void OnDropDownClosing(object sender, System.ComponentModel.CancelEventArgs e) {
            _lastSearchStartIdx = -1;
        }

        private void ShowHidePopup() {
            // Runs only when nothing is selected and the caret is past the first character,
            // because the character before the caret is read.
            if (SelectionLength == 0 && SelectionStart > 0) {
                string text = Text;
                char ch = text[(SelectionStart - 1)];
                char searchStartChar = '\0';
                if (_lastSearchStartIdx != -1 && _lastSearchStartIdx < text.Length) {
                    searchStartChar = text[_lastSearchStartIdx];
                }

                if (Array.Exists(_searchCharacters, item => item == ch)) {
                    // A trigger mid-word does not count: in "x @" with the caret at 3, index 1 is
                    // whitespace, so the token starts at 2 and the query is "@". In "a@" the
                    // dropdown closes instead.
                    if (SelectionStart - 1 == 0 || char.IsWhiteSpace(text, SelectionStart - 2)) {
                        _lastSearchStartIdx = SelectionStart - 1;
                        InitiateSearch(ch.ToString());
                    }
                    else {
                        InitiateSearch(null);
                    }
                }
                else if (_lastSearchStartIdx != -1 && SelectionStart > _lastSearchStartIdx && Array.Exists(_searchCharacters, item => item == searchStartChar)) {
                    // The query runs from the trigger up to the caret and keeps the trigger, so
                    // "@jo" with the trigger at 0 and the caret at 3 gives "@jo".
                    string cmd = Text.Substring(_lastSearchStartIdx, SelectionStart - _lastSearchStartIdx);

                    InitiateSearch(cmd);
                }
                else {
                    InitiateSearch(null);
                }
            }
            else if (SelectionStart == 0) {
                InitiateSearch(null);
            }
        }

        private void InitiateSearch(string query) {
            // With no provider or no internet the call returns at once, and an open dropdown stays
            // as it is.
            if (Provider == null || Provider.ConnectionState == SolvaTra.Common.Enums.ConnectionState.NoInternet)
                return;

            if (Project != null && !query.IsNullOrEmpty()) {
                if (_dropDown == null || _dropDown.IsDisposed) {
                    _dropDown = new CommonUI.AutoComplete.AutoCompleteItemsDropDown(ItemSelected);
                    _dropDown.Closing += OnDropDownClosing;
                }
                int top = Height + 1;
                Point caretCoords;
                if (SolvaTra.Common.Win32.User32.GetCaretPos(out caretCoords)) {
                    // Places the popup 1.4 line heights below the caret. If the caret position
                    // cannot be read, the popup sits just below the control.
                    top = (int)(caretCoords.Y + Font.GetHeight() * 1.4);
                }
                _dropDown.Show(_textbox, -1, top, _textbox.Width);

                _searchHandler.SearchItems(query);
            }
            else if (_dropDown != null && !_dropDown.IsDisposed) {
                // An empty query, or no project, ends the token and disposes of the dropdown.
                _lastSearchStartIdx = -1;
                _dropDown.SafeDispose();
                _dropDown = null;
            }
        }

        private void ItemSelected(object item) {
            int idx = _lastSearchStartIdx;
            var selectedItem = (ProducteevObjectBase)item;
            if (idx != -1) {
                string text = Text;
                // Swaps the typed token for the item name but keeps the trigger. With "@jo", idx 0
                // and the caret at 3, this removes "jo" and inserts "John ", giving "@John " with
                // the caret at 0+4+2=6.
                if (SelectionStart > idx + 1) {
                    text = text.Remove(idx + 1, SelectionStart - 1 - idx);
                }
                text = text.Insert(idx + 1, selectedItem.Name + " ");
                Text = text;
                SelectionStart = idx + selectedItem.Name.Length + 2;
                _lastSearchStartIdx = -1;
                PerformLayout();
            }
        }

        private void OnSearch(CommonUI.AutoComplete.SearchData searchData) {
            if (Provider != null && !searchData.Query.IsNullOrEmpty() && Project != null) {
                Provider.TaskService.GetSuggestions(Project.Id, searchData.Query, searchData.OperationHandle, (results, ex) => {
                    // Results are forwarded even when the callback reports an exception.
                    _searchHandler.SearchCompleted(searchData, results);
                });
            }
        }

        private void HandleSearchResults(CommonUI.AutoComplete.SearchData searchData, ProducteevObjectBase[] items) {
            if (_dropDown != null && !_dropDown.IsDisposed) {
                if (items != null && items.Length > 0) {
                    _dropDown.SetItems(items);
                }
                else if (items == null) {
                    _dropDown.SetInfoText(SolvaTra.Common.Strings.GStrings.G_UnableToRetrieve);
                }
                else {
                    _dropDown.SetInfoText(SolvaTra.Common.Strings.GStrings.G_NoResults);
                    // A query that has gone past a space and now matches nothing is treated as a
                    // finished word, so the token is dropped and the dropdown closes.
                    if (searchData.Query.Contains(' ')) {
                        InitiateSearch(null);
                    }
                }
            }
        }

        protected override void KeyDown(KeyEventArgs e) {
            if (_dropDown != null && !_dropDown.IsDisposed) {
                // While the dropdown exists, keys it consumes and Escape do not reach the base
                // textbox.
                if (_dropDown.HandleExternalKeyDown(e.KeyData) || e.KeyData == Keys.Escape) {
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                }
            }
            // Return with any mix of Shift, Control or Alt is suppressed in multiline mode, so no
            // line break can be typed.
            if (!e.Handled && Multiline && (e.KeyData & ~(Keys.Shift | Keys.Control | Keys.Alt)) == Keys.Return) {
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
            if (!e.Handled)
                base.KeyDown(e);
        }

        protected override void OnLostFocus(object sender, EventArgs e) {
            // The dropdown is kept when it has itself become the active window, such as when an
            // item is clicked. Any other focus loss disposes of it.
            IntPtr activeHandle = SolvaTra.Common.Win32.User32.GetActiveWindow();
            if (_dropDown != null && !_dropDown.IsDisposed && _dropDown.Handle != activeHandle) {
                _dropDown.Dispose();
                _dropDown = null;
            }

            base.OnLostFocus(sender, e);
        }
    }
}
