/*
 * Shows one group of search-result feeds: a header with a result count, an optional status
 * message, a list of feed item controls created on demand from a given type, and a "more" link.
 * UpdateData(SearchResultsFeedsData) chooses the message and works out whether more results exist.
 * Its list overload then reuses, hides or creates item controls by comparing each result with the
 * item's Tag. Layout stacks the visible items under the header, capped at MaxItems unless
 * Expanded, and sets Height; Paint draws hover and selection backgrounds beneath the items. Hover
 * and selection are indices into the shared item list, and the mouse and key handlers move the
 * selection, raise ItemSelected and post selection or double-click events through the context.
 */
namespace EltaRel.UI.SearchFeeds
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Windows.Forms;

	using CommonUI;
	using CommonUI.LightUi;

	using Office.Common;
	using Office.Common.ContextEvents;

	using SolvaTra.Common.Context;
	using SolvaTra.Common.Win32;
	using SolvaTra.Common.Objects.SearchResults;
	using SolvaTra.Common.Utilities;

	using SolvaTra.Outlook.Common.Events.Search;
	using SolvaTra.Outlook.Common.Strings;

	using EltaRel.UI.Search;

	internal sealed class FeedsGroupControl : LightContainer
	{
		public event Action<FeedsGroupControl> HeaderClick;
		public event Action<FeedsGroupControl> ItemSelected;

		/// <summary>
		/// Index i holds the control for result i; hidden controls stay in the list so later
		/// updates can reuse them.
		/// </summary>
		private readonly List<FeedItemBase> _items = new List<FeedItemBase>();

		private readonly string _header;
		private readonly Type _feedItemType;
		private readonly IntPtr _explorerHandle;
		private readonly bool _isSearchGroup;

		/// <summary>
		/// -1 means no hovered item and no selected item; otherwise both values index into _items.
		/// </summary>
		private int _hoveredItemIdx = -1;
		private int _selectedItemIdx = -1;
		/// <summary>
		/// Caps how many items are laid out, painted, hovered and reached by keys while the group
		/// is not expanded.
		/// </summary>
		private int _maxItems = 4;
		
		private readonly LightLabel _headerLabel;
		private readonly LightLabel _messageLabel;
		private readonly LightLabel _searchMoreLabel;

		private SearchResultsFeedsData _searchResultsFeedsData;
		private bool _expanded;
		/// <summary>
		/// True only when the search has finished and more results exist than are loaded; the more
		/// link also needs Expanded to show.
		/// </summary>
		private bool _hasMore;

		/// <summary>
		/// feedItemType must be castable to FeedItemBase and have a parameterless constructor,
		/// because items are built with Activator.CreateInstance and cast.
		/// </summary>
		public FeedsGroupControl(string header, Type feedItemType, IntPtr explorerHandle, bool isSearchGroup)
			: base(false, false)
		{
			ArgChecker.AssertArgNotNull(feedItemType, "feedItemType");
			ArgChecker.AssertArgNotNullOrEmpty(header, "header");

			_header = header;
			_feedItemType = feedItemType;
			_explorerHandle = explorerHandle;
			_isSearchGroup = isSearchGroup;

			_headerLabel = new LightLabel(header, RenderUtils.Segoe9Bold, Color.Gray, true) { HoverFont = RenderUtils.Segoe9BoldUnderline };
			_headerLabel.Click += OnHeaderLabelClick;
			_headerLabel.AutoSize = false;
			AddChildControl(_headerLabel);

			_messageLabel = new LightLabel(null, RenderUtils.Segoe9, RenderUtils.LightBlackColor, false);
			_messageLabel.Visible = false;
			AddChildControl(_messageLabel);

			_searchMoreLabel = new LightLabel(OStrings.O_SuperSearch_FeedGroup_More_Label, RenderUtils.Segoe10, RenderUtils.LinkBlueColor, true);
			_searchMoreLabel.Height = _searchMoreLabel.Height + 4;
			_searchMoreLabel.HoverFont = RenderUtils.Segoe10Underline;
			_searchMoreLabel.HoverBackColor = Color.WhiteSmoke;
			_searchMoreLabel.Visible = false;
			_searchMoreLabel.AutoSize = false;
			_searchMoreLabel.Alignment = ContentAlignment.MiddleCenter;
			_searchMoreLabel.Click += OnSearchMoreLabelClick;
			AddChildControl(_searchMoreLabel);
		}

		public int MaxItems
		{
			get { return _maxItems; }
			set { _maxItems = value; }
		}

		public bool Expanded
		{
			get { return _expanded; }
			set { _expanded = value; }
		}

		public bool HasData
		{
			// Visible items are always packed from index 0 by UpdateData, so checking the first
			// item is enough.
			get { return (_items.Count > 0) && _items[0].Visible; }
		}

		public int SelectedItemIdx
		{
			get { return _selectedItemIdx; }
		}

		/// <summary>
		/// Works in two passes. Example: items hold A, B, C and feeds is A, D; item 0 keeps A
		/// untouched, item 1 is cleared and rebound to D, and item 2 is hidden and cleared.
		/// </summary>
		public void UpdateData(IList<SearchResultItem> feeds)
		{
			for (int i = 0; i < _items.Count; i++)
			{
				FeedItemBase childFeedItemBase = _items[i];

				if (feeds.Count <= i || feeds[i] != childFeedItemBase.Tag)
				{
					childFeedItemBase.Visible = false;
					childFeedItemBase.Tag = null;

					childFeedItemBase.ClearData();

					// The selection is dropped when its item loses its result, so the index never
					// points at a cleared item.
					if (_selectedItemIdx == i)
					{
						_selectedItemIdx = -1;
					}
				}
			}

			for (int i = 0; i < feeds.Count; i++)
			{
				FeedItemBase feedItemBase;

				if (_items.Count <= i)
				{
					// Extra controls are created only when there are more results than controls so
					// far.
					feedItemBase = (FeedItemBase)Activator.CreateInstance(_feedItemType);
					_items.Add(feedItemBase);
					AddChildControl(feedItemBase);
				}
				else
				{
					feedItemBase = _items[i];
				}

				// Only items whose result changed are rebound, so unchanged items keep their
				// current state.
				if (feedItemBase.Tag != feeds[i])
				{
					feedItemBase.Visible = true;
					feedItemBase.Width = Width;
					feedItemBase.Tag = feeds[i];
					feedItemBase.SetData(feeds[i]);
				}
			}
		}

		/// <summary>
		/// Example: totals 0 while in progress shows the searching message; TotalCount 50 with
		/// FeedsCount 20 after finishing sets _hasMore; both 0 and finished shows the no-input or
		/// no-results message, depending on Query.
		/// </summary>
		public void UpdateData(SearchResultsFeedsData feedsData)
		{
			_searchResultsFeedsData = feedsData;

			_messageLabel.Visible = false;
			_hasMore = false;

			// Taking the larger value keeps the total from falling below the number already
			// loaded.
			int totalCount = Math.Max(feedsData.TotalCount, feedsData.FeedsCount);

			if (totalCount > 0 || feedsData.InProgress)
			{
				if (totalCount < 1)
				{
					_messageLabel.Visible = true;
					_messageLabel.Text = OStrings.O_SuperSearch_FeedGroup_Searching_Label;
				}
				else if (!feedsData.InProgress && (feedsData.HasMore || (feedsData.FeedsCount < feedsData.TotalCount)))
				{
					_hasMore = true;
				}
			}
			else
			{
				_messageLabel.Visible = true;
				_messageLabel.Text = _searchResultsFeedsData.Query.IsNullOrEmpty()
					? OStrings.O_SuperSearch_FeedGroup_NoInput_Label
					: String.Format(OStrings.O_SuperSearch_FeedGroup_NoResults_Label, _header.ToLower());
			}

			UpdateData(feedsData.Feeds);
		}

		public void ClearData()
		{
			_hoveredItemIdx = -1;
			_selectedItemIdx = -1;
			_searchResultsFeedsData = null;
			_hasMore = false;

			foreach (FeedItemBase feedItemBase in _items)
			{
				feedItemBase.Visible = false;
				feedItemBase.Tag = null;
				feedItemBase.ClearData();
			}

			// At most 20 controls are kept for reuse; with 35 items, the last 15 are disposed and
			// removed.
			if (_items.Count > 20)
			{
				for (int i = 20; i < _items.Count ; i++)
				{
					_items[i].Dispose();
				}

				_items.RemoveRange(20, _items.Count - 20);
			}
		}

		public void ClearSelectedItem()
		{
			if (_selectedItemIdx > -1)
			{
				// Bounds check, since the selected index may be past the end of the item list.
				if (_items.Count > _selectedItemIdx)
				{
					_items[_selectedItemIdx].ClearSelectedItem();
				}

				_selectedItemIdx = -1;
				InvalidateUi(true);
			}
		}

		/// <summary>
		/// The selected item gets the key first and can consume it. With canBeFirst, Up with
		/// nothing selected picks the last reachable item and Up at index 0 clears the selection;
		/// Down mirrors this. Without canBeFirst, Up and Down only move inside the group.
		/// </summary>
		public void HandleKeyDown(VirtualKeys keyCode, bool canBeFirst)
		{
			if (_selectedItemIdx > -1)
			{
				if (_items[_selectedItemIdx].HandleKeyDown(keyCode, _explorerHandle))
				{
					return;
				}
			}

			switch (keyCode)
			{
				case VirtualKeys.Up:
					if (canBeFirst && _selectedItemIdx == -1)
					{
						UpdateSelectedItem(GetLastIndex());
					}
					else if (canBeFirst && _selectedItemIdx == 0)
					{
						ClearSelectedItem();
					}
					else if (_selectedItemIdx > 0)
					{
						UpdateSelectedItem(_selectedItemIdx - 1);
					}

					SelectFeedAndScrollToView();
					break;

				case VirtualKeys.Down:
					if (canBeFirst && _selectedItemIdx == -1)
					{
						UpdateSelectedItem(0);
					}
					else if (canBeFirst && _selectedItemIdx == GetLastIndex())
					{
						ClearSelectedItem();
					}
					else if (_selectedItemIdx < GetLastIndex())
					{
						UpdateSelectedItem(_selectedItemIdx + 1);
					}

					SelectFeedAndScrollToView();
					break;

				case VirtualKeys.Home:
					// Home and End act only when expanded, but still re-post the current
					// selection.
					if (_expanded)
					{
						if (_selectedItemIdx != 0)
						{
							UpdateSelectedItem(0);
						}
					}

					SelectFeedAndScrollToView();
					break;

				case VirtualKeys.End:
					if (_expanded)
					{
						if (_selectedItemIdx != GetLastIndex())
						{
							UpdateSelectedItem(GetLastIndex());
						}
					}

					SelectFeedAndScrollToView();
					break;

				case VirtualKeys.Enter:
					if (_selectedItemIdx != -1)
					{
						// Enter posts the double-click event synchronously for the selected item's
						// result.
						SolvaTraContext.Context.Invoke(this, new FeedDoubleClickedEventArgs((SearchResultItem)_items[_selectedItemIdx].Tag));
					}
					break;

				case VirtualKeys.Left:
				case VirtualKeys.Right:
					break;
			}
		}

		private void OnHeaderLabelClick(LightComponent control, LightMouseEventArgs e)
		{
			if (HeaderClick != null)
			{
				// The click is marked handled only when someone subscribes.
				e.Handled = true;
				HeaderClick(this);
			}
		}

		private void OnSearchMoreLabelClick(LightComponent control, LightMouseEventArgs e)
		{
			// Mouse handling stays off until the next Layout turns it back on. The request uses
			// the data from the last UpdateData(SearchResultsFeedsData) call.
			_searchMoreLabel.HandleMouse = false;
			SolvaTraContext.Context.InvokeAsync(this, new SearchMoreRequestEventArgs(_explorerHandle, _searchResultsFeedsData.SearchGuid, _searchResultsFeedsData.Type, _searchResultsFeedsData.Query));
		}

		protected override void Paint(Graphics g, Rectangle clipRectangle)
		{
			// Backgrounds are filled before the items paint, and selection after hover, so the
			// selected color wins on the same item.
			if (_hoveredItemIdx > -1 && _hoveredItemIdx <= GetLastIndex())
			{
				FeedItemBase feedItemBase = _items[_hoveredItemIdx];
				g.FillRectangle(Brushes.WhiteSmoke, feedItemBase.LeftDeep, feedItemBase.TopDeepScroll, feedItemBase.Width, feedItemBase.Height);
			}

			if (_selectedItemIdx > -1 && _selectedItemIdx <= GetLastIndex())
			{
				FeedItemBase feedItemBase = _items[_selectedItemIdx];
				g.FillRectangle(OutlookUiUtils.SelectedBlueBrush, feedItemBase.LeftDeep, feedItemBase.TopDeepScroll, feedItemBase.Width, feedItemBase.Height);
			}
			
			// Uses the same visibility cap as Layout and GetLastIndex.
			for (int i = 0; i < _items.Count && (_expanded || i < _maxItems); i++)
			{
				CallPaint(_items[i], g, clipRectangle);
			}
			
			if (_expanded && _isSearchGroup)
			{
				// In an expanded search group, the header is moved against the scroll offset so it
				// stays at the top. The white fill hides items scrolled under it, and the header
				// is painted after the items so it draws on top.
				_headerLabel.Top = -GetVerticalOffsetDeep() + 5;

				g.FillRectangle(
					Brushes.White, 
					0, 
					0,
					Width, 
					_headerLabel.BottomDeepScroll + 3);
			}
			
			// Two one-pixel lines, 3 and 4 pixels below the header, form the separator.
			g.DrawLine(RenderUtils.BorderPen, 0, _headerLabel.BottomDeepScroll + 3, Width, _headerLabel.BottomDeepScroll + 3);
			g.DrawLine(RenderUtils.BorderPen, 0, _headerLabel.BottomDeepScroll + 4, Width, _headerLabel.BottomDeepScroll + 4);

			
			CallPaint(_headerLabel, g, clipRectangle);

			CallPaint(_messageLabel, g, clipRectangle);

			CallPaint(_searchMoreLabel, g, clipRectangle);
		}

		/// <summary>
		/// Height is built up in steps and each later step overwrites it. Example: header bottom
		/// 20, three visible 30-pixel items, collapsed with MaxItems 4: item tops are 25, 55 and
		/// 85, and Height is 115; a shown more link would get Top 120.
		/// </summary>
		protected override void Layout()
		{
			if (Visible)
			{
				_headerLabel.Text = GetFeedsHeaderString();
				_headerLabel.Location = HiDpiUtils.ScaleValue(new Point(5, 4));
				_headerLabel.Width = Width;

				if (_messageLabel.Visible)
				{
					_messageLabel.MaxWidth = Width - 3;
					_messageLabel.PerformLayout();

					_messageLabel.Top = _headerLabel.Bottom + 10;
					// Centered, but never closer than 2 pixels to the left edge.
					_messageLabel.Left = Math.Max((Width - _messageLabel.Width) / 2, 2);

					Height = _messageLabel.Bottom + 2;
				}

				if (_items.Count > 0 && _items[0].Visible)
				{
					int i = 0;
					// Stops at the end of the list, at the cap when collapsed, or at the first
					// hidden item.
					for (; (i < _items.Count) && (_expanded || (i < _maxItems)) && _items[i].Visible; i++)
					{
						FeedItemBase feedItemBase = _items[i];

						feedItemBase.Width = Width;
						feedItemBase.Top = (i == 0) ? _headerLabel.Bottom + 5 : _items[i - 1].Bottom;

						feedItemBase.IsLast =  false;
						feedItemBase.PerformLayout();
					}

					// i is at least 1 here because item 0 is visible, so the last laid-out item
					// gets IsLast.
					_items[i - 1].IsLast = true;

					Height = _items[i - 1].Bottom;
				}

				_searchMoreLabel.Visible = _hasMore && _expanded;

				if (_searchMoreLabel.Visible)
				{
					_searchMoreLabel.HandleMouse = true;
					_searchMoreLabel.Top = Height + 5;
					_searchMoreLabel.Width = Width;
					_searchMoreLabel.PerformLayout();

					Height = _searchMoreLabel.Bottom + 2;
				}
			}
		}

		/// <summary>
		/// Examples: HasMore with total 1200 gives "[1,200+]"; collapsed gives just the total;
		/// expanded with 20 of 50 loaded gives "[20 of 50]". While in progress, the searching label
		/// is appended. With no data or a zero total, only the header is returned.
		/// </summary>
		private string GetFeedsHeaderString()
		{
			string counter = String.Empty;

			if (_searchResultsFeedsData != null)
			{
				int currentCount = _searchResultsFeedsData.FeedsCount;
				int totalCount = Math.Max(_searchResultsFeedsData.TotalCount, currentCount);

				if (totalCount > 0)
				{
					if (_searchResultsFeedsData.HasMore)
					{
						counter = totalCount.ToString("N0") + "+";
					}
					else if (!_expanded)
					{
						counter = totalCount.ToString("N0");
					}
					else if (totalCount > currentCount)
					{
						counter = currentCount.ToString("N0") + " of " + totalCount.ToString("N0");
					}
					else
					{
						counter = currentCount.ToString("N0");
					}

					counter = String.Format(" [{0}]{1}", counter, _searchResultsFeedsData.InProgress ? " " + OStrings.O_SuperSearch_FeedGroup_CounterSearching_Label : String.Empty);
				}
				else
				{
					counter = String.Empty;
				}
			}

			return _header + counter;
		}

		protected override void MouseMove(MouseEventArgs e)
		{
			// The items are rescanned only when nothing is hovered or the pointer has left the
			// hovered item; the last matching visible item wins.
			if (_hoveredItemIdx < 0 || !_items[_hoveredItemIdx].IsMouseInControl(e.Location))
			{
				FeedItemBase oldFeedItemWithMouseOver = null;
				FeedItemBase newFeedItemWithMouseOver = null;

				if (_hoveredItemIdx > -1)
				{
					oldFeedItemWithMouseOver = _items[_hoveredItemIdx];
					ClearHover();
				}

				for (int i = 0; i < _items.Count && (_expanded || i < _maxItems); i++)
				{
					if (_items[i].Visible && _items[i].IsMouseInControl(e.Location))
					{
						_hoveredItemIdx = i;

						newFeedItemWithMouseOver = _items[_hoveredItemIdx];
					}
				}

				// Both the old and the new item are invalidated so that the hover background
				// moves.
				if (oldFeedItemWithMouseOver != null)
				{
					oldFeedItemWithMouseOver.InvalidateUi(false);
				}

				if (newFeedItemWithMouseOver != null)
				{
					newFeedItemWithMouseOver.InvalidateUi(false);
				}
			}

			if (IsMouseInControl(e.Location))
			{
				// The cursor is set on the parent control and shows a hand only over an item.
				GetParentControl().Cursor = _hoveredItemIdx > -1 ? Cursors.Hand : Cursors.Default;
			}

			base.MouseMove(e);
		}

		protected override void MouseLeave()
		{
			if (_hoveredItemIdx > -1)
			{
				ClearHover();
				GetParentControl().Invalidate();
			}

			base.MouseLeave();
		}

		private void ClearHover()
		{
			_hoveredItemIdx = -1;
			GetParentControl().Cursor = Cursors.Default;
		}

		protected override void MouseClick(LightMouseEventArgs e)
		{
			//So user can drag scrollbar without getting a click event
			base.MouseClick(e);

			// Items get the click only if the base did not handle it. The item that handles it
			// becomes selected through _hoveredItemIdx, which MouseMove set.
			if (!e.Handled)
			{
				foreach (FeedItemBase feedItemBase in _items)
				{
					if ((feedItemBase.IsMouseInControl(e.Location)) && feedItemBase.HandleMouseClick(e, _isSearchGroup, _explorerHandle))
					{
						if (_selectedItemIdx > -1 && _selectedItemIdx != _hoveredItemIdx)
						{
							_items[_selectedItemIdx].ClearSelectedItem();
						}

						UpdateSelectedItem(_hoveredItemIdx);
						break;
					}
				}
			}

			if (!e.Handled && _hoveredItemIdx > -1)
			{
				if (e.IsDouble)
				{
					e.Handled = true;
					SolvaTraContext.Context.Invoke(this, new FeedDoubleClickedEventArgs((SearchResultItem)_items[_hoveredItemIdx].Tag));
				}
				else if (_isSearchGroup && _selectedItemIdx != _hoveredItemIdx)
				{
					e.Handled = true;

					if (_selectedItemIdx > -1)
					{
						_items[_selectedItemIdx].ClearSelectedItem();
					}
					UpdateSelectedItem(_hoveredItemIdx);

					//This is required to stop if from loosing the focus to the message body when clicking the item
					SolvaTraContext.Context.InvokeAsync(this, new FeedSelectedEventArgs((SearchResultItem)_items[_hoveredItemIdx].Tag, _explorerHandle));
				}
			}
		}

		/// <summary>
		/// Stores the index, repaints and raises ItemSelected; it does not touch the item's own
		/// selection state.
		/// </summary>
		private void UpdateSelectedItem(int selectedItemIdx)
		{
			this._selectedItemIdx = selectedItemIdx;
			InvalidateUi(true);

			if (ItemSelected != null)
			{
				ItemSelected(this);
			}
		}

		/// <summary>
		/// Returns the last visible item, capped at MaxItems-1 when collapsed. Example: 6 visible
		/// with MaxItems 4 gives 3; none visible gives -1.
		/// </summary>
		private int GetLastIndex()
		{
			int lastIndex = _items.Count - 1;

			while (lastIndex > -1 && !_items[lastIndex].Visible)
			{
				lastIndex--;
			}

			if (!_expanded)
			{
				return Math.Min(_maxItems - 1, lastIndex);
			}
			else
			{
				return lastIndex;
			}
		}

		private void SelectFeedAndScrollToView()
		{
			if (_selectedItemIdx > -1)
			{
				FeedItemBase selectItem = _items[_selectedItemIdx];

				//This is required to stop if from loosing the focus to the message body when clicking the item
				SolvaTraContext.Context.InvokeAsync(this, new FeedSelectedEventArgs((SearchResultItem)selectItem.Tag, _explorerHandle));

				// When expanded, the top margin includes the header height plus 15 so the item is
				// not hidden under the pinned header; when collapsed, the margin is 10. The bottom
				// margin is 15.
				ScrollIntoView(selectItem.TopDeep - (_expanded ? _headerLabel.Height + 15 : 10), selectItem.BottomDeep + 15);
			}
		}

		protected override void Disposed()
		{
			// Only empties the list; it does not dispose the item controls itself.
			_items.Clear();

			base.Disposed();
		}
	}
}
