/*
 * Shows a search box over a list in a popup. Each text change sends the trimmed query through an
 * ItemsSearchHandler, whose Search callback asks the provider's search service for up to ten
 * people and whose completion callback fills the list. Picking a person, by a click or by Enter on
 * the selected row, builds an AtMention from the person's id and name. The popup then closes when
 * CloseOnFinish is set, and the mention goes to the callback. Up and Down move the selection
 * without leaving the text box.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CommonUI.Misc;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;

namespace CommonUI.AutoComplete
{
    /// <summary>
    /// A popup at a screen point for mentioning a person: typing searches the provider's people,
    /// Enter or a click picks one (onSelected gets the mention) and closes; Escape closes.
    /// </summary>
    [System.ComponentModel.DesignerCategory("")]
    public class AtMentionsPopup : PopupForm, IHostedControl
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IntPtr _ownerWindow;
        private readonly IMinevioServiceProvider _provider;
        private readonly Action<AtMention> _onSelected;
        private readonly TextBox _queryTextBox;
        private readonly AutoCompleteDropDownItemsView _itemsView;
        private readonly ItemsSearchHandler<MinevioPerson> _searchHandler;

        public AtMentionsPopup(IntPtr ownerWindow, IMinevioServiceProvider provider, Action<AtMention> onSelected)
        {
            _ownerWindow = ownerWindow;
            _provider = provider;
            _onSelected = onSelected;
            CloseOnFinish = true;
            // The one-pixel padding keeps the child controls inside the border drawn by OnPaint.
            Padding = new Padding(1);
            Width = HiDpiUtils.ScaleValue(220);
            _queryTextBox = new TextBox { Dock = DockStyle.Top, BorderStyle = BorderStyle.FixedSingle, Font = RenderUtils.Segoe9 };
            // The handler reads _searchHandler only when the text changes, by which time the
            // constructor has assigned it at its end.
            _queryTextBox.TextChanged += (s, e) => _searchHandler.SearchItems(_queryTextBox.Text.Trim());
            _queryTextBox.KeyDown += OnQueryKeyDown;
            _itemsView = new AutoCompleteDropDownItemsView { Dock = DockStyle.Fill, TabStop = false };
            _itemsView.ItemClicked += item => Pick((MinevioPerson)item);
            // The Fill view is added before the Top text box, so docking gives the text box the
            // top edge and the list the rest.
            Controls.Add(_itemsView);
            Controls.Add(_queryTextBox);
            // The height is the text box plus 150 scaled pixels for the list.
            Height = _queryTextBox.Height + HiDpiUtils.ScaleValue(150);
            _searchHandler = new ItemsSearchHandler<MinevioPerson> { OnSearch = Search, OnSearchCompleted = (data, people) => _itemsView.SetItems(people.Cast<object>().ToArray()) };
        }

        public IntPtr RealOwnerHandle
        {
            get { return _ownerWindow; }
        }

        public bool CloseOnFinish { get; set; }

        /// <summary>
        /// The point given to ShowPopup is a screen point.
        /// </summary>
        protected override Point GetPopupLocation(Control owner, int left, int top)
        {
            return new Point(left, top);
        }

        protected override void AfterShow()
        {
            _queryTextBox.Focus();
        }

        private void Search(SearchData data)
        {
            // An empty query or a missing provider completes at once with no people, so the list
            // empties.
            if (_provider == null || data.Query.Length == 0)
            {
                _searchHandler.SearchCompleted(data, new MinevioPerson[0]);
                return;
            }
            // The result limit is ten, and the operation handle from SearchData goes with the
            // request.
            _provider.SearchService.SearchSpotlight(data.Query, SpotlightSearchType.People, SearchPlaceFilter.None, 10, data.OperationHandle, (results, ex) =>
            {
                if (ex != null)
                {
                    _log.Warn("People search for a mention failed", ex);
                }
                // A failed search is logged and reported as an empty result; null results or a
                // null people list also count as empty.
                _searchHandler.SearchCompleted(data, results != null && results.People != null ? results.People : new MinevioPerson[0]);
            });
        }

        private void OnQueryKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Up:
                    _itemsView.SelectUp();
                    e.Handled = true;
                    break;
                case Keys.Down:
                    _itemsView.SelectDown();
                    e.Handled = true;
                    break;
                case Keys.Enter:
                    if (_itemsView.SelectedItem != null)
                    {
                        Pick((MinevioPerson)_itemsView.SelectedItem);
                    }
                    // Enter is always consumed, with or without a selection; suppressing the key
                    // press keeps it from reaching the text box.
                    e.Handled = e.SuppressKeyPress = true;
                    break;
            }
        }

        private void Pick(MinevioPerson person)
        {
            var mention = new AtMention(person.Id, person.Name);
            // The popup closes before the callback runs, so the callback sees it closed.
            if (CloseOnFinish)
            {
                ClosePopup();
            }
            if (_onSelected != null)
            {
                _onSelected(mention);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            e.Graphics.DrawRectangle(RenderUtils.BorderPen, 0, 0, Width - 1, Height - 1);
        }
    }
}
