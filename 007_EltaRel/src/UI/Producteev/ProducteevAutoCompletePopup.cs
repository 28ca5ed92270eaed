/*
 * Shows a search popup with one text box. Typing, or focusing the box while the provider isn't
 * connecting, passes the trimmed query to an ItemsSearchHandler, whose OnSearch starts up to three
 * TaskService requests depending on the search type. Each request callback reports back through
 * the handler to HandleSearchResults, which must run on the main thread. Results go into a
 * drop-down list that is created when first needed, while the loading, empty and failed states
 * replace the list with a line of info text. Enter or a click on a list item raises ItemsSelected
 * and closes the popup.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using CommonUI;
using CommonUI.AutoComplete;
using CommonUI.Misc;
using CommonUI.LightUi;
using SolvaTra.Common.Context;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects.Producteev;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common.Strings;
using SolvaTra.Providers.Producteev;

namespace EltaRel.UI.Producteev
{
	[System.ComponentModel.DesignerCategory("")]
	public sealed class ProducteevAutoCompletePopup : PopupForm, IHostedControl
    {
		private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
		
		private readonly IntPtr _realOwnerParent;
		private readonly ProducteevProvider _provider;
		private readonly ProducteevSearchType _searchType;
        private AutoCompleteDropDownItemsView _itemsView;
		private readonly ExtendedTextBox _textBox;
		/// <summary>
		/// Drawn below the search band, but only while no list is shown.
		/// </summary>
		private string _infoText;
		private readonly string _searchInfoText;

        private readonly ItemsSearchHandler<ProducteevObjectBase> _searchHandler;
		private readonly int _triangleHeight;
		/// <summary>
		/// Collects the batches of the combined search type, which arrive one request at a time; a
		/// call to HandleSearchResults with null search data resets it.
		/// </summary>
		private List<ProducteevObjectBase> _allItems;

		public event Action<ProducteevObjectBase> ItemsSelected;

		public ProducteevAutoCompletePopup(IntPtr realOwnerParent, ProducteevProvider provider, ProducteevSearchType searchType,
			bool showTriangle = false)
		{
			ArgChecker.AssertArgNotNull(provider, "provider");

			// In the combined search type this limit is split three ways, so 12 gives (12 - 1) / 3
			// = 3 items per kind.
			ResultsLimit = 12;
			DoubleBuffered = true;

            // Height of the band at the top that holds the pointer triangle; 0 means no triangle
            // is drawn and the box starts at the top edge.
            _triangleHeight = showTriangle ? 10 : 0;
			
			_realOwnerParent = realOwnerParent;
			_provider = provider;
			_searchType = searchType;
	        _searchInfoText = GetInfoTextBySearchType(searchType);
			
			SuspendLayout();
			AutoSize = false;
			// The transparency key equals the back colour, so pixels the base background paint
			// leaves in that colour turn see-through; only the white box and triangle drawn in
			// OnPaintBackground stay visible.
			TransparencyKey = Color.FromArgb(254, 254, 254);
			BackColor = Color.FromArgb(254, 254, 254);
			Padding = new Padding(1);
			Width = HiDpiUtils.ScaleValue(240);
			Height = _triangleHeight + Font.Height * 2;
            Font = RenderUtils.Segoe8;

			// Create text box in which the user will type
			_textBox = new ExtendedTextBox();
			_textBox.BorderStyle = BorderStyle.None;
			_textBox.Font = Font;
			// Centres the text box vertically in the two-line search band below the triangle,
			// shifted down by one pixel.
			_textBox.Top = _triangleHeight + (Font.Height * 2 - _textBox.Height) / 2 + 1;
			_textBox.Left = HiDpiUtils.ScaleValue(3);
			Controls.Add(_textBox);
			
			_searchHandler = new ItemsSearchHandler<ProducteevObjectBase>();
			_searchHandler.OnSearch = OnSearch;
			_searchHandler.OnSearchCompleted = HandleSearchResults;
		    _closeKeys = new List<Keys>() {Keys.Escape, Keys.Tab};
		    ResumeLayout(false);
			PerformLayout();

			// Hook upp events
			_textBox.TextChanged += OnSearchTextChanged;
			_textBox.KeyDown += OnTextBoxKeyDown;
			_textBox.GotFocus += OnTextBoxFocus;
		}

	    protected override void CloseDispose()
	    {
	        // Drops all subscribers so the closed popup keeps no references to their handlers.
	        ItemsSelected = null;
	    }

	    public IntPtr RealOwnerHandle
		{
			get { return _realOwnerParent; }
		}

		public string ProjectId { get; set; }

		public int ResultsLimit { get; set; }

		public IEnumerable<ProducteevObjectBase> ItemsToFilter { get; set; }

		/// <summary>
		/// X position of the triangle tip in popup coordinates; OnPaintBackground replaces values
		/// too close to either edge.
		/// </summary>
		public int TrianglePosition { get; set; }
		
		protected override ILog Log
		{
			get { return _log; }
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			// The info text goes in a second two-line band under the search band, which
			// SetInfoText makes room for by growing the popup to four lines.
			if ((_itemsView == null) && !_infoText.IsNullOrEmpty())
			{
				var padding = HiDpiUtils.ScaleValue(3);
				var infoTextTextBounds = new Rectangle(padding, _triangleHeight + Font.Height * 2 + padding, Width - padding * 2,
					Font.Height * 2 - padding * 2);
				TextRenderer.DrawText(e.Graphics, _infoText, Font, infoTextTextBounds, Color.DimGray,
					TextFormatFlags.VerticalCenter | TextFormatFlags.WordEllipsis);
			}
			// The placeholder is drawn beside the text box, which LayoutTextBox shrinks to 6 px
			// while it is empty, so the caret stays visible at its left.
			if (_textBox.Text.IsNullOrEmpty() && !_searchInfoText.IsNullOrEmpty())
			{
				var searchDescBounds = new Rectangle(_textBox.Left + HiDpiUtils.ScaleValue(5), _triangleHeight, Width - _textBox.Left - HiDpiUtils.ScaleValue(5),
					Font.Height * 2 - 1);
				TextRenderer.DrawText(e.Graphics, _searchInfoText, Font, searchDescBounds, Color.DimGray,
					TextFormatFlags.VerticalCenter | TextFormatFlags.WordEllipsis);
			}
		}
		
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			base.OnPaintBackground(e);

			var g = e.Graphics;

            // The triangle is drawn in layers: a grey triangle, the white box and its grey border,
            // then a white triangle one pixel lower, which leaves a one-pixel grey outline on the
            // triangle's slanted sides.
            if (_triangleHeight > 0)
            {
                var originalSmoothingMode = g.SmoothingMode;
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // The tip is kept at least 26 scaled px from both edges, and an out-of-range value
                // falls back to the left limit; unscaled with Width 240, a value of 300 is drawn
                // at 26.
                int triangleMiddleX = TrianglePosition <= (Width - HiDpiUtils.ScaleValue(26)) && 
                                      TrianglePosition >= HiDpiUtils.ScaleValue(26) ? TrianglePosition : HiDpiUtils.ScaleValue(26);
                g.FillPolygon(Brushes.DarkGray, GetTriangleAt(new Point(triangleMiddleX, _triangleHeight), _triangleHeight * 2));
                g.FillRectangle(Brushes.White, 0, _triangleHeight, Width, Height - _triangleHeight);
                g.SmoothingMode = originalSmoothingMode;
                g.FillRectangle(Brushes.White, 0, _triangleHeight, Width, Height - _triangleHeight);
                g.SmoothingMode = SmoothingMode.AntiAlias;
                g.DrawRectangle(Pens.DarkGray, 0, _triangleHeight, Width - 1, Height - _triangleHeight - 1);
                g.FillPolygon(Brushes.White, GetTriangleAt(new Point(triangleMiddleX, _triangleHeight + 1), _triangleHeight * 2));
                g.SmoothingMode = originalSmoothingMode;
            }
            else
            {
                g.FillRectangle(Brushes.White, 0, 0, Width, Height);
                g.DrawRectangle(Pens.DarkGray, 0, 0, Width - 1, Height - 1);
            }
		}

        /// <summary>
        /// The triangle is twice as wide as it is tall; with middleBottom (50, 10) and width 20 the
        /// points are (40, 10), (60, 10) and (50, 0).
        /// </summary>
        private static Point[] GetTriangleAt(Point middleBottom, int width)
        {
            return new Point[]
                       {
                           new Point(middleBottom.X - width/2, middleBottom.Y),
                           new Point(middleBottom.X + width/2, middleBottom.Y),
                           new Point(middleBottom.X, middleBottom.Y - width/2)
                       };
        }

		protected override void BeforeShow()
		{
			// Sizes the text box before showing, so the placeholder layout matches the current
			// text.
			LayoutTextBox();
		}

		protected override void AfterShow()
		{
			_textBox.Focus();
		}

		private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
		{	
			// Up, Down and Enter only act while a list is shown; marking them handled keeps the
			// text box from also moving its caret.
			if ((_itemsView != null) && (e.KeyCode == Keys.Down))
			{
				_itemsView.SelectDown();
				e.Handled = true;
			}
			else if ((_itemsView != null) && (e.KeyCode == Keys.Up))
			{
				_itemsView.SelectUp();
				e.Handled = true;
			}
			else if ((_itemsView != null) && (e.KeyCode == Keys.Return))
			{
				OnItemSelected(_itemsView.SelectedItem);
				e.Handled = true;
			}
		}

		private void OnTextBoxFocus(object sender, EventArgs e)
		{
			// Focusing starts a search only when the provider isn't connecting, whereas a text
			// change always searches.
			InitiateSearch(false);
		}

		private void OnSearchTextChanged(object sender, EventArgs e)
		{
			InitiateSearch(true);
		}

		// This method is called when the user selects an item in the list
		private void OnItemSelected(object item)
		{
		    if (ItemsSelected != null)
		    {
		        // The clicked item arrives as object and is cast here, so a list item that isn't a
		        // ProducteevObjectBase makes this throw.
		        ItemsSelected((ProducteevObjectBase) item);
		    }
			ClosePopup();
		}

		private void OnViewResize(object sender, EventArgs e)
		{
			// The popup's height follows the list's height, plus 2 px below it.
			Height = (_itemsView.Bottom + 2);
		}

        private void OnSearch(SearchData searchData)
        {
			// The same handle goes to every request; each callback ignores error and passes
			// results on, so a failed request arrives as null.
			var operationHandle = searchData.OperationHandle;
			switch (_searchType)
			{
				case ProducteevSearchType.Labels:
					// With an empty query and no ProjectId, no request is made, so no results come
					// back for this search.
					if (searchData.Query.IsNullOrEmpty())
					{
						if (!ProjectId.IsNullOrEmpty())
						{
							_provider.TaskService.GetSuggestions(ProjectId, "#", operationHandle, (results, error) =>
									_searchHandler.SearchCompleted(searchData, results));
						}
					}
					else
					{
						_provider.TaskService.SearchLabels(searchData.Query, 1, ResultsLimit, operationHandle, (results, error) =>
								_searchHandler.SearchCompleted(searchData, results));
					}
					break;

				case ProducteevSearchType.Assignees:
				case ProducteevSearchType.Followers:
					if (searchData.Query.IsNullOrEmpty())
					{
						if (!ProjectId.IsNullOrEmpty())
						{
							// Assignee suggestions use the "+" prefix and follower suggestions the
							// "@" prefix, as labels use "#".
							var prefix = (_searchType == ProducteevSearchType.Assignees) ? "+" : "@";
							_provider.TaskService.GetSuggestions(ProjectId, prefix, operationHandle, (results, error) =>
									_searchHandler.SearchCompleted(searchData, results));
						}
					}
					else
					{
						_provider.TaskService.SearchContacts(searchData.Query, 1, ResultsLimit, operationHandle, (results, error) =>
								_searchHandler.SearchCompleted(searchData, results));
					}
					break;

				case ProducteevSearchType.Projects:
					if (searchData.Query.IsNullOrEmpty())
					{
						_provider.TaskService.GetProjects(1, ResultsLimit, operationHandle, (results, error) =>
								_searchHandler.SearchCompleted(searchData, results));
					}
					else
					{
						_provider.TaskService.SearchProject(searchData.Query, 1, ResultsLimit, operationHandle, (results, error) =>
								_searchHandler.SearchCompleted(searchData, results));
					}
					break;

				case ProducteevSearchType.NetworkProjectsPeopleAndLabels:
					// Queues a call with null search data on the form thread before the three
					// requests start, which makes HandleSearchResults begin a fresh list holding
					// only the network entry.
					SolvaTraContext.Context.InvokeFormAsync(() => HandleSearchResults(null, new ProducteevObjectBase[0]));
					// One slot is kept for the network entry; with the default 12, each request
					// asks for 3 items, so at most 10 are shown.
					var limit = (ResultsLimit - 1) / 3;
					if (searchData.Query.IsNullOrEmpty())
					{
						_provider.TaskService.GetProjects(1, limit, operationHandle, (results, error) =>
								_searchHandler.SearchCompleted(searchData, results));
						_provider.TaskService.GetLabels(1, limit, operationHandle, (results, error) =>
								_searchHandler.SearchCompleted(searchData, results));
						_provider.TaskService.GetContacts(1, limit, operationHandle, (results, error) =>
								_searchHandler.SearchCompleted(searchData, results));
					}
					else
					{
						_provider.TaskService.SearchProject(searchData.Query, 1, limit, operationHandle, (results, error) =>
								_searchHandler.SearchCompleted(searchData, results));
						_provider.TaskService.SearchLabels(searchData.Query, 1, limit, operationHandle, (results, error) =>
								_searchHandler.SearchCompleted(searchData, results));
						_provider.TaskService.SearchContacts(searchData.Query, 1, limit, operationHandle, (results, error) =>
								_searchHandler.SearchCompleted(searchData, results));
					}
					break;
			}
        }

		private void HandleSearchResults(SearchData searchData, ProducteevObjectBase[] items)
		{
			SolvaTraContext.Context.ValidateMainThread();

			if (_searchType == ProducteevSearchType.NetworkProjectsPeopleAndLabels)
			{
				// Null search data only comes from the reset queued by OnSearch, so the network
				// entry always heads a new list.
				if (searchData == null)
				{
					_allItems = new List<ProducteevObjectBase>();
					_allItems.Add(new ProducteevNetwork(_provider.ProviderId, _provider.ProviderName));
				}
				// A null batch from a failed request is skipped, because AddRange rejects
				// null.
				if (items != null)
				{
					_allItems.AddRange(items);
				}
				// The whole list is re-sorted and re-filtered after every batch, so the order
				// doesn't depend on which request finished first; the network entry is filtered by
				// Id like any other item.
				_allItems.Sort(CompareProducteevObjectsByType);
				var itemsToFilter = ItemsToFilter;
				if (!itemsToFilter.IsNullOrEmpty())
				{
					_allItems.RemoveAll(x =>
						itemsToFilter.Any(y => y.Id == x.Id));
				}
				SetItems(_allItems.ToArray());
			}
			else
			{
				// In the single-request types, results that are all filtered out show the refine
				// hint, null shows the retrieval failure and an empty array shows no results.
				if (!items.IsNullOrEmpty())
				{
					if (!ItemsToFilter.IsNullOrEmpty())
					{
						items = items.Where(x =>
							ItemsToFilter.All(y => y.Id != x.Id)).ToArray();
					}
					if (items.Length != 0)
					{
						SetItems(items);
					}
					else
					{
						SetInfoText(GStrings.G_RefineSearch);
					}
				}
				// If we didn't find anything, show message
				else if (items == null)
				{
					SetInfoText(GStrings.G_UnableToRetrieve);
				}
				else
				{
					SetInfoText(GStrings.G_NoResults);
				}
			}
		}

		private void InitiateSearch(bool isTextChanged)
		{
			LayoutTextBox();

            // _provider can't be null here, because the constructor checks it.
            if (isTextChanged || (_provider != null && _provider.ConnectionState != ConnectionState.Connecting))
            {
                string query = _textBox.Text;
                if (!query.IsNullOrEmpty())
                {
                    query = query.Trim();
                }
                _searchHandler.SearchItems(query);
                // The loading text removes any current list until the next results arrive.
                SetInfoText(GStrings.G_Loading);
            }
		}

		private void SetItems(ProducteevObjectBase[] items)
		{
			// The list is created on the first results and placed under the search band, inset by
			// the 1 px padding on each side.
			if (_itemsView == null)
			{
                _itemsView = new AutoCompleteDropDownItemsView();
                _itemsView.TabStop = false;
                _itemsView.Font = Font;
                _itemsView.MaximumSize = HiDpiUtils.ScaleValue(new Size(0, 400));
                _itemsView.ItemClicked += OnItemSelected;
                _itemsView.Location = new Point(1, _triangleHeight + Font.Height * 2 + 1);
                _itemsView.Width = (Width - 2);
                _itemsView.Resize += OnViewResize;
                Controls.Add(_itemsView);
			}
			_itemsView.SetItems(items);
		}

		private void SetInfoText(string infoText)
		{
			SolvaTraContext.Context.ValidateMainThread();

			_infoText = infoText;
			
			// Remove ListView because it's not neccessary
			_itemsView.SafeDispose(false);
			Controls.Remove(_itemsView);
			_itemsView = null;
			// Without info text the popup is two lines high, and with it four; with a triangle of
			// 10 and Font.Height 13, that is 36 or 62.
			Height = _triangleHeight + Font.Height * (infoText.IsNullOrEmpty() ? 2 : 4);
			Invalidate();
		}

		private static int CompareProducteevObjectsByType(ProducteevObjectBase p1, ProducteevObjectBase p2)
		{
			// Ranks are network 1, project 2, contact 3 and anything else 4, so a project "b"
			// sorts before a contact "a", and two projects compare by ordinal name.
			int p1Type = (p1.IsNetwork) ? 1 : ((p1.IsProject) ? 2 : ((p1.IsContact) ? 3 : 4));
			int p2Type = (p2.IsNetwork) ? 1 : ((p2.IsProject) ? 2 : ((p2.IsContact) ? 3 : 4));
			if (p1Type == p2Type)
			{
				return String.Compare(p1.Name, p2.Name, StringComparison.Ordinal);
			}
			return p1Type.CompareTo(p2Type);
		}

		private void LayoutTextBox()
		{
			var sidePadding = 2;
			// While the box is empty and a placeholder exists, the box is only 6 px wide so the
			// placeholder text drawn in OnPaint is visible.
			if (_textBox.Text.IsNullOrEmpty() && !_searchInfoText.IsNullOrEmpty())
			{
                _textBox.Width = 6;
			}
			else
			{
				_textBox.Width = Width - HiDpiUtils.ScaleValue(3) - sidePadding;
				// Moving the caret to 0 and back to 1 places it after the only character once the
				// box has widened from 6 px.
				if ((_textBox.Text.Length == 1))
				{
					_textBox.SelectionStart = 0;
					_textBox.SelectionStart = 1;
				}
			}
		}

		private static string GetInfoTextBySearchType(ProducteevSearchType searchType)
		{
			switch (searchType)
			{
				case ProducteevSearchType.Labels:
					return OStrings.O_Producteev_AutoComplete_LabelsInfoText;
				case ProducteevSearchType.Assignees:
				case ProducteevSearchType.Followers:
					return OStrings.O_Producteev_AutoComplete_ContactsInfoText;
				case ProducteevSearchType.Projects:
					return OStrings.O_ProducteevView_SearchProjects;
				case ProducteevSearchType.NetworkProjectsPeopleAndLabels:
					return OStrings.O_ProducteevView_SearchAll;
			}
			// Any other search type has no placeholder, so the text box always keeps its full
			// width.
			return null;
		}
	}
}
