/*
 * Shows a scrollable vertical list of Producteev task rows built from JSON objects, with a "load
 * more" link under the last row. Row objects are kept and refilled across refreshes, and one
 * hovered row and one selected row are tracked by index. Mouse and keyboard input move the hover
 * and the selection. A click on a row's status or priority icon shows the new value at once, then
 * asks the handler to save it and applies the handler's result in a callback. In calendar view,
 * dragging a row starts a copy drag-drop; in the other view, selecting a row raises events that
 * show a preview.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CommonUI;
using CommonUI.AutoComplete;
using CommonUI.LightUi;
using CommonUI.Misc;
using SolvaTra.Common.Cache;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Objects.Producteev;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common.Events;
using EltaRel.Components.Producteev;
using OStrings = SolvaTra.Outlook.Common.Strings.OStrings;
using GStrings = SolvaTra.Common.Strings.GStrings;

namespace EltaRel.UI.Producteev.View
{
    internal sealed class ProducteevViewListControl : ScrollableVerticalControl
    {
        /// <summary>
        /// Supplies every outside operation: loading more items, saving status and priority,
        /// building drag text, and the provider and explorer ids put on raised events.
        /// </summary>
        private readonly ProducteevViewHandler _handler;
        /// <summary>
        /// When true, a left-button drag over a row starts drag-drop, and selecting a row raises no
        /// preview events.
        /// </summary>
        private readonly bool _calendarView;
        /// <summary>
        /// Rows are reused across ShowTasksList calls. The visible rows are always a leading run of
        /// the list, which LayoutItems relies on when it stops at the first hidden row; Clear
        /// disposes and removes all of them.
        /// </summary>
        private readonly List<ProducteevViewItem> _items = new List<ProducteevViewItem>();
        private readonly LightLabel _loadMoreLabel;
        /// <summary>
        /// Assigned when the priority dropdown opens and set back to null once a priority is
        /// picked; while it is set, OnKeyDown lets it handle keys first.
        /// </summary>
        private AutoCompleteItemsDropDown _popup;
        /// <summary>
        /// Index into _items of the row under the pointer, or -1 when there is none.
        /// </summary>
        private int _hoveredItemIdx = -1;
        /// <summary>
        /// Index into _items of the selected row, or -1 when there is none.
        /// </summary>
        private int _selectedItemIdx = -1;
        /// <summary>
        /// Keeps a held left button from starting a second drag; any mouse move without the left
        /// button resets it.
        /// </summary>
        private bool _dragDropStarted;

        public ProducteevViewListControl(ProducteevViewHandler handler, bool calendarView)
        {
            ArgChecker.AssertArgNotNull(handler, "handler");

            _handler = handler;
            _calendarView = calendarView;

            DoubleBuffered = true;

            BackColor = Color.White;

            // The label is built with this control as its parent. AutoSize is turned off so the
            // width set in LayoutItems is kept, and the extra 4 pixels of height pad the link.
            _loadMoreLabel = new LightLabel(this, OStrings.Streams_LoadMore, RenderUtils.Segoe10, RenderUtils.LinkBlueColor, true);
            _loadMoreLabel.Height += 4;
            _loadMoreLabel.HoverFont = RenderUtils.Segoe10Underline;
            _loadMoreLabel.HoverBackColor = Color.WhiteSmoke;
            _loadMoreLabel.AutoSize = false;
            _loadMoreLabel.Alignment = ContentAlignment.MiddleCenter;
            _loadMoreLabel.Click += OnLoadMoreLabelClick;
        }

        /// <summary>
        /// Refills the rows from jsonObject. Rows past the new count are hidden, and if the
        /// selection pointed at one it is dropped. The remaining rows are reused or created and
        /// given their data. Example: 5 rows shown and 3 objects passed gives rows 0–2 visible and
        /// rows 3–4 hidden. adjustSelection is added to a still-valid selected index, so selected 2
        /// with adjustSelection 1 selects row 3.
        /// </summary>
        public void ShowTasksList(List<JsonObject> jsonObject, DiskImageCache imageCache, bool hasMore, int adjustSelection)
        {
            for (var i = 0; i < _items.Count; i++)
            {
                var item = _items[i];
                if (jsonObject.Count <= i)
                {
                    item.Visible = false;
                    if (_selectedItemIdx == i)
                        _selectedItemIdx = -1;
                }
            }

            for (var i = 0; i < jsonObject.Count; i++)
            {
                ProducteevViewItem item;
                if (_items.Count <= i)
                {
                    item = new ProducteevViewItem(this);
                    _items.Add(item);
                }
                else
                    item = _items[i];

                item.Visible = true;
                item.Width = Width;
                item.IsLast = i == jsonObject.Count - 1;
                item.SetData(jsonObject[i], imageCache);
            }


            // Marks the hovered row again after its data has been set.
            if (_hoveredItemIdx > -1 && _hoveredItemIdx < _items.Count)
            {
                _items[_hoveredItemIdx].IsHovered = true;
            }

            if (_selectedItemIdx > -1 && _selectedItemIdx < _items.Count)
            {
                _selectedItemIdx += adjustSelection;
                _items[_selectedItemIdx].IsSelected = true;
            }
            else if (_selectedItemIdx == -1 && jsonObject.Count > 0)
                UpdateSelectedItem(0);

            // Showing the label also resets it from the loading text and re-enables clicks that
            // OnLoadMoreLabelClick turned off.
            _loadMoreLabel.Visible = hasMore;
            if (_loadMoreLabel.Visible)
            {
                _loadMoreLabel.Text = OStrings.Streams_LoadMore;
                _loadMoreLabel.HandleMouse = true;
            }
        }

        /// <summary>
        /// Because the rows are disposed, the next ShowTasksList builds new ones.
        /// </summary>
        public void Clear()
        {
            _hoveredItemIdx = -1;
            _selectedItemIdx = -1;
            foreach (var item in _items)
            {
                item.Dispose();
            }
            _items.Clear();

            ScrollVisible = false;
            _loadMoreLabel.Visible = false;
        }

        /// <summary>
        /// HandleMouse works as a guard: after one request it stays false until ShowTasksList or
        /// LayoutItems sets it again, so repeated clicks or key presses send only one load request.
        /// The keyboard handler calls this with null arguments.
        /// </summary>
        private void OnLoadMoreLabelClick(LightComponent sender, LightMouseEventArgs e)
        {
            if (_loadMoreLabel.HandleMouse)
            {
                _loadMoreLabel.Text = GStrings.G_Loading;
                _loadMoreLabel.HandleMouse = false;
                _handler.LoadMoreItems();
                _loadMoreLabel.InvalidateUi(false);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // The hit test runs again only when no row is hovered or the pointer has left the
            // hovered row, so moves within one row cost nothing.
            if (_hoveredItemIdx < 0 || !_items[_hoveredItemIdx].IsMouseInControl(e.Location))
            {
                ProducteevViewItem oldHovered = null;
                ProducteevViewItem newHovered = null;

                if (_hoveredItemIdx > -1)
                {
                    oldHovered = _items[_hoveredItemIdx];
                    ClearHover();
                }

                for (var i = 0; i < _items.Count; i++)
                {
                    if (_items[i].Visible && _items[i].IsMouseInControl(e.Location))
                    {
                        _hoveredItemIdx = i;
                        newHovered = _items[_hoveredItemIdx];
                        newHovered.IsHovered = true;
                    }
                }

                // Only the row that lost hover and the row that gained it are repainted, not the
                // whole control.
                if (oldHovered != null)
                    oldHovered.InvalidateUi(false);

                if (newHovered != null)
                    newHovered.InvalidateUi(false);
            }

            if (e.Button == MouseButtons.Left)
            {
                // In calendar view a drag starts once per held left button over a hovered row,
                // carrying the text the handler builds from the row's Tag. DoDragDrop returns only
                // when the drag ends.
                if (!_dragDropStarted && _calendarView && _hoveredItemIdx > -1)
                {
                    var dragString = _handler.GetDragDropString((JsonObject)_items[_hoveredItemIdx].Tag);
                    var dropData = new DataObject(DataFormats.StringFormat, dragString);
                    DoDragDrop(dropData, DragDropEffects.Copy);
                    _dragDropStarted = true;
                }
            }
            else _dragDropStarted = false;


            // The hand cursor marks a hovered row.
            Cursor = _hoveredItemIdx > -1 ? Cursors.Hand : Cursors.Default;

            base.OnMouseMove(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            if (_hoveredItemIdx > -1)
            {
                ClearHover();
                Invalidate();
            }

            base.OnMouseLeave(e);
        }

        /// <summary>
        /// The index is checked against the list before use, because the row list may have been
        /// cleared.
        /// </summary>
        private void ClearHover()
        {
            if (_hoveredItemIdx > -1 && _hoveredItemIdx < _items.Count)
                _items[_hoveredItemIdx].IsHovered = false;
            _hoveredItemIdx = -1;
            Cursor = Cursors.Default;
        }

        /// <summary>
        /// A click on the status icon toggles completion and a click on the priority icon opens the
        /// dropdown; each acts only when the row allows the edit and is enabled. A click elsewhere
        /// selects the row. A row stays disabled while its save is pending, so repeated clicks on
        /// it are ignored.
        /// </summary>
        protected override void OnMouseClick(MouseEventArgs e)
        {
            Focus();
            if (_hoveredItemIdx > -1)
            {
                var item = _items[_hoveredItemIdx];
                if (item.IsOnStatusIcon(e.Location))
                {
                    if (item.CanEditStatus && item.Enabled)
                        HandleSetTaskStatus(item);
                }
                else if (item.IsOnPriorityIcon(e.Location))
                {
                    if (item.CanEditPriority && item.Enabled)
                        ShowPriorityDropdown(item);
                }
                else if (_selectedItemIdx != _hoveredItemIdx)
                {
                    UpdateSelectedItem(_hoveredItemIdx);
                }
            }

            base.OnMouseClick(e);
        }

        protected override void OnDoubleClick(EventArgs e)
        {
            Focus();
            if (_hoveredItemIdx > -1)
            {
                // EventArgs has no location, so the current mouse position is turned into client
                // coordinates for the icon hit tests.
                var point = PointToClient(Control.MousePosition);
                var item = _items[_hoveredItemIdx];
                if (!item.IsOnStatusIcon(point) && !item.IsOnPriorityIcon(point))
                    SolvaTraContext.Context.InvokeAsync(this,
                                                        new OpenProducteevTaskPreviewEventArgs(
                                                            _handler.Provider.ProviderId,
                                                            JsonObject.Create(new Dictionary<string, JsonObject> { { "task", (JsonObject)item.Tag } })));
            }

            base.OnDoubleClick(e);
        }

        /// <summary>
        /// Optimistic toggle: the row shows the opposite state at once and is disabled. The
        /// callback re-enables it and shows the handler's final value, falling back to the state
        /// before the click when that value is null.
        /// </summary>
        private void HandleSetTaskStatus(ProducteevViewItem item)
        {
            item.Enabled = false;
            var oldIsCompleted = item.IsCompleted;
            item.SetState(!item.IsCompleted);
            item.InvalidateUi(true);

            _handler.UpdateTaskStatus(item.TaskId, item.IsCompleted, (finalIsCompleted, exception) =>
                                                                         {
                                                                             item.Enabled = true;
                                                                             item.SetState(finalIsCompleted ?? oldIsCompleted);
                                                                             item.InvalidateUi(true);
                                                                         });
        }

        private void ShowPriorityDropdown(ProducteevViewItem item)
        {
            // The pick callback is run through InvokeFormAsync. It applies the same optimistic
            // pattern as HandleSetTaskStatus: it shows the new priority, disables the row, and
            // restores the old priority if the handler returns null.
            _popup = new AutoCompleteItemsDropDown(delegate(object priorityObj)
                                                       {
                                                           SolvaTraContext.Context.InvokeFormAsync(delegate
                                                                                                       {
                                                                                                           _popup = null;

                                                                                                           var oldPriority = item.Priority;
                                                                                                           var newPriority = ((ProducteevPriority)priorityObj).Priority;

                                                                                                           item.Enabled = false;
                                                                                                           item.SetPriority(newPriority);
                                                                                                           item.InvalidateUi(true);

                                                                                                           _handler.UpdateTaskPriority(item.TaskId, newPriority, (finalPriority, exception) =>
                                                                                                                                                                      {
                                                                                                                                                                          item.Enabled = true;
                                                                                                                                                                          item.SetPriority(finalPriority ?? oldPriority);
                                                                                                                                                                          item.InvalidateUi(true);
                                                                                                                                                                      });
                                                                                                       });
                                                       });
            _popup.IsAllowClicksOnParent = false;
            _popup.Width = HiDpiUtils.ScaleValue(160);
            // The items list priorities from high to low: arr[0] holds priority 5 and arr[5] holds
            // priority 0, each with its display name.
            var arr = new object[6];
            for (var i = 5; i >= 0; i--)
                arr[5 - i] = new ProducteevPriority(i, ProducteevUiUtils.GetPriorityName(i));
            _popup.SetItems(arr);
            // The popup opens just under the row's priority icon, 2 pixels below its bottom.
            _popup.ShowPopup(this, item.PriorityLeftDeep, item.PriorityBottomDeepScroll + 2);
        }

        /// <summary>
        /// Clears the old selection, scrolls the new row into view and marks it. Outside calendar
        /// view it then raises a selection event synchronously and a preview event asynchronously
        /// for the row's task, each with a fresh Guid.
        /// </summary>
        private void UpdateSelectedItem(int selectedItemIdx)
        {
            if (_selectedItemIdx > -1)
                _items[_selectedItemIdx].IsSelected = false;

            _selectedItemIdx = selectedItemIdx;
            var item = _items[selectedItemIdx];
            item.ScrollIntoView();
            item.IsSelected = true;
            Invalidate();

            if (!_calendarView)
            {
                SolvaTraContext.Context.Invoke(this, new ContactSelectedEventArgs(_handler.ExplorerId, Guid.NewGuid()));
                SolvaTraContext.Context.InvokeAsync(this, new ShowProducteevPreviewEventArgs(_handler.ExplorerId, Guid.NewGuid(), _handler.Provider.ProviderId, item.TaskId, null, null));
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (_popup != null && _popup.HandleExternalKeyDown(e.KeyCode))
                return;

            if (e.KeyCode == Keys.Down)
            {
                // Moves down only to a visible next row. At the end of the visible rows it scrolls
                // a page and asks for more items if the link is shown.
                if (_selectedItemIdx < _items.Count - 1 && _items[_selectedItemIdx + 1].Visible)
                    UpdateSelectedItem(_selectedItemIdx + 1);
                else
                {
                    ScrollPageDown();
                    if (_loadMoreLabel.Visible)
                        OnLoadMoreLabelClick(null, null);
                }
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Up)
            {
                // At the first row, or with no selection, Up does nothing.
                if (_selectedItemIdx > 0)
                    UpdateSelectedItem(_selectedItemIdx - 1);

                e.Handled = true;
            }
            else if (e.KeyCode == Keys.PageUp && _selectedItemIdx > -1)
            {

                // Walks upward to the first row whose TopDeepScroll is at or below 0, then steps
                // back one row if it went past the top. The result is the topmost row that starts
                // inside the control.
                var newIdx = _selectedItemIdx;
                while (newIdx > 0)
                {
                    if (_items[newIdx].TopDeepScroll <= 0)
                        break;

                    newIdx--;
                }

                newIdx = _items[newIdx].TopDeepScroll > 0 ? newIdx : newIdx + 1; //We went to far

                // If that row is already selected, the walk continues to the row whose top is at
                // or above 30 − Height, so about one control height up with 30 pixels of overlap.
                // Example: with Height 400 it stops at the first row whose top is at or below
                // −370.
                if (newIdx == _selectedItemIdx)
                {
                    while (newIdx > 0)
                    {
                        if (_items[newIdx].TopDeepScroll <= 30 - Height)
                            break;

                        newIdx--;
                    }
                }

                if (_selectedItemIdx != newIdx)
                    UpdateSelectedItem(newIdx);

                e.Handled = true;
            }
            else if (e.KeyCode == Keys.PageDown && _selectedItemIdx > -1)
            {
                // The mirror of PageUp: it finds the last row whose bottom is still below Height.
                // If that row is already selected, it goes on to the row whose bottom reaches 2 ×
                // Height − 30; with Height 400 that is 770.
                var newIdx = _selectedItemIdx;
                while (newIdx < _items.Count - 1)
                {
                    if (_items[newIdx].BottomDeepScroll >= Height)
                        break;

                    newIdx++;
                }

                newIdx = _items[newIdx].BottomDeepScroll < Height ? newIdx : newIdx - 1; //We went to far

                if (newIdx == _selectedItemIdx)
                {
                    while (newIdx < _items.Count - 1)
                    {
                        if (_items[newIdx].BottomDeepScroll >= Height + Height - 30)
                            break;

                        newIdx++;
                    }
                }

                // With no row left to move to, it scrolls a page and asks for more items, as the
                // Down key does.
                if (_selectedItemIdx != newIdx)
                    UpdateSelectedItem(newIdx);
                else
                {
                    ScrollPageDown();
                    if (_loadMoreLabel.Visible)
                        OnLoadMoreLabelClick(null, null);
                }

                e.Handled = true;
            }
            else if (e.KeyCode == Keys.Home)
            {
                if (_items.Count > 0 && _items[0].Visible)
                    UpdateSelectedItem(0);
                e.Handled = true;
            }
            else if (e.KeyCode == Keys.End)
            {
                // End selects the last visible row, which can lie before hidden rows that are kept
                // for reuse.
                int last = _items.FindLastIndex(item => item.Visible);
                if (last > -1)
                    UpdateSelectedItem(last);
                e.Handled = true;
            }


            base.OnKeyDown(e);
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            // The scrollbar is wanted only when at least one row is visible.
            var vsbVisible = ScrollVisible = _items.Count > 0 && _items[0].Visible;
            var bottom = LayoutItems();

            ScrollClientHeight = bottom;
            // If assigning ScrollClientHeight changed ScrollVisible, the rows are laid out again
            // so their widths and positions match the new scrollbar state.
            if (vsbVisible != ScrollVisible)
                ScrollClientHeight = LayoutItems();

            PerformScrollerLayout();
        }

        /// <summary>
        /// Stacks the visible leading rows from top 3, each one starting at the bottom of the row
        /// above, and places the link 5 pixels under the last row. Example: two rows 40 high sit at
        /// tops 3 and 43 and end at 83, so the link's top is 88. It returns the lower of the link's
        /// bottom (when the link is shown) or the rows' bottom, plus 2, as the scrollable height.
        /// </summary>
        private int LayoutItems()
        {
            var bottom = 0;

            if (_items.Count > 0 && _items[0].Visible)
            {
                int i;
                for (i = 0; i < _items.Count && _items[i].Visible; i++)
                {
                    var item = _items[i];
                    item.Width = GetWidth();
                    item.Top = i == 0 ? 3 : _items[i - 1].Bottom;
                    item.PerformLayout();
                }

                bottom = _items[i - 1].Bottom;
            }

            _loadMoreLabel.HandleMouse = true; //We do it here to make scrolling code in PerformScrollerLayout happen
            _loadMoreLabel.Top = bottom + 5;
            _loadMoreLabel.Width = Width;
            _loadMoreLabel.PerformLayout();
            return (_loadMoreLabel.Visible ? _loadMoreLabel.Bottom : bottom) + 2;
        }
    }
}
