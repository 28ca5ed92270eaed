/*
 * Shows a vertically scrolling list of feed entries inside a parent scrollable panel, reusing item
 * controls across updates. UpdateData fills the pooled items from the data context, and Layout
 * stacks the visible ones and sizes the scroll area. The mouse handlers track _selectedItem, which
 * Paint highlights and MouseClick opens as a link. A red alert label takes the list's place when
 * the providers manager is empty and the machine setting to ignore the account is not true. The
 * label is refreshed on a context event that the constructor subscribes to and Disposed
 * unsubscribes from; clicking it asks the context to manage service providers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CommonUI.LightUi;
using CommonUI.Misc;
using SolvaTra.Common.CommonUI.LightUi;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Social;
using SolvaTra.Outlook.Common.Strings;
using CommonUI;
using SolvaTra.Common.Config;

namespace EltaRel.UI.Full
{
    internal sealed class MinevioFeedControl : DataControlBase
    {
        /// <summary>
        /// Pool of item controls that grows to the largest feed count seen and never shrinks while
        /// the control lives; visible items always form a prefix starting at index 0.
        /// </summary>
        private readonly List<MinevioFeedItem> _items = new List<MinevioFeedItem>();
        private readonly LightLabel _accountAlertLabel;
        /// <summary>
        /// Item under the mouse, or null; drives the highlight, the hand cursor and the click
        /// target.
        /// </summary>
        private MinevioFeedItem _selectedItem;

        #region Construction

        public MinevioFeedControl(ScrollableVerticalControl parent)
            : base(parent, true)
        {
            _accountAlertLabel = new LightLabel(OStrings.O_SocialBar_NotConnectedToMinevioMessage, RenderUtils.Segoe10, Color.White, true)
                                                 {
                                                     Top = HiDpiUtils.ScaleValue(10),
                                                     BackColor = OutlookUiUtils.RedBackColor, 
                                                     Padding = new Padding(5),
                                                     MaxHeight = 500, 
                                                     Visible = false
                                                 };
                                            _accountAlertLabel.Click += new Action<LightComponent, LightMouseEventArgs>(OnAccountAlertLabelClick);            
            AddChildControl(_accountAlertLabel);
            OutlookContext.Context.GetEventHolder<MinevioProvidersChangedEventArgs>().Event += OnServiceProviderChanged;
            // Called once directly with null args so the label matches the current provider state
            // before any event fires.
            OnServiceProviderChanged(this, null);
        }

        #endregion // Construction

        #region Public Methods

        public override void UpdateData(SocialBarDataContext dataContext)
        {
            if (Visible)
            {
                // Hiding everything first keeps extras from a longer earlier feed hidden: with 5
                // items pooled and 3 feeds, items 3 and 4 stay invisible.
                foreach (var item in _items)
                {
                    item.Visible = false;
                }
                for (var i = 0; i < dataContext.MinevioFeeds.Count; i++)
                {
                    MinevioFeedItem item;
                    if (_items.Count <= i)
                    {
                        item = new MinevioFeedItem();
                        _items.Add(item);
                        AddChildControl(item);
                    }
                    else
                    {
                        item = _items[i];
                    }
                    item.Visible = true;
                    item.Width = GetWidth();
                    item.SetData(dataContext.MinevioFeeds[i]);
                    // The link stored in Tag is what MouseClick later opens.
                    item.Tag = dataContext.MinevioFeeds[i].Link;
                }
                Scrollable.ScrollValue = 0; // Scroll to top
            }
        }

        #endregion

        protected override void Paint(Graphics g, Rectangle clipRectangle)
        {
            if (_selectedItem != null)
            {
                // Drawn before base.Paint so the children render on top of the highlight.
                g.FillRectangle(Brushes.WhiteSmoke, _selectedItem.LeftDeep, _selectedItem.TopDeepScroll, _selectedItem.Width, _selectedItem.Height);
            }
            if (_accountAlertLabel.Visible)
            {
                // Border sits 4 pixels outside the label on each side.
                g.DrawRectangle(RenderUtils.BorderPen, _accountAlertLabel.LeftDeep - 4, _accountAlertLabel.TopDeepScroll - 4, _accountAlertLabel.Width + 7, _accountAlertLabel.Height + 7);
            }
            base.Paint(g, clipRectangle);
        }

        #region Layout

        protected override void Layout()
        {
            Width = _parent.Width;
            if (Visible)
            {
                // Checking only item 0 is enough because visible items are a prefix; with none
                // visible, the label branch runs instead.
                if (_items.Count > 0 && _items[0].Visible)
                {
                    Scrollable.ScrollVisible = true;
                    Height = LayoutItems();
                    // Loop to refresh the scroll-mark
                    if (SetScrollClientHeight(Height))
                    {
                        // When SetScrollClientHeight returns true, layout and sizing are repeated
                        // once; the second result is not checked, so no third pass happens.
                        Height = LayoutItems();
                        SetScrollClientHeight(Height);
                    }
                }
                else
                {
                    Height = _parent.Height;
                    if (_accountAlertLabel.Visible)
                    {
                        _accountAlertLabel.MaxWidth = GetWidth() - 10;
                        _accountAlertLabel.PerformLayout();
                        // Centers the label, e.g. width 300 and label 200 gives Left 50.
                        _accountAlertLabel.Left = (GetWidth() - _accountAlertLabel.Width) / 2;
                    }
                    SetScrollClientHeight(1); // Some small number is fine to avoid divide by 0s
                }
            }
        }

        private int LayoutItems()
        {
            int index;
            // Stops at the first hidden item, so stale pooled items are never positioned.
            for (index = 0; index < _items.Count && _items[index].Visible; index++)
            {
                var item = _items[index];
                item.Width = GetWidth();
                // Each item starts at the previous item's Bottom, so heights come from each item's
                // own PerformLayout.
                item.Top = index == 0 ? 0 : _items[index - 1].Bottom;
                item.PerformLayout();
            }
            // Needs item 0 visible, otherwise index - 1 is -1; Layout checks this before calling.
            // Adds a 4 pixel bottom margin.
            return _items[index - 1].Bottom + 4;
        }

        #endregion // Layout

        #region User Input

        protected override void MouseMove(MouseEventArgs e)
        {
            bool redraw = false;
            // A rescan happens only once the mouse leaves the current item, so moving within it
            // costs nothing.
            if (_selectedItem == null || !_selectedItem.IsMouseInControl(e.Location))
            {
                if (_selectedItem != null)
                {
                    _selectedItem = null;
                    redraw = true;
                }
                foreach (var item in _items)
                {
                    // No break, so if items overlapped the last match would win.
                    if (item.Visible && item.IsMouseInControl(e.Location))
                    {
                        _selectedItem = item;
                        redraw = true;
                    }
                }
                // Cursor change and repaint happen only when the selection actually changed.
                if (redraw)
                {
                    GetParentControl().Cursor = _selectedItem != null ? Cursors.Hand : Cursors.Default;
                    GetParentControl().Invalidate();
                }
            }
            base.MouseMove(e);
        }

        protected override void MouseLeave()
        {
            if (_selectedItem != null)
            {
                _selectedItem = null;
                // Selection was just cleared, so this always sets the default cursor.
                GetParentControl().Cursor = _selectedItem != null ? Cursors.Hand : Cursors.Default;
                GetParentControl().Invalidate();
            }
            base.MouseLeave();
        }

        protected override void MouseClick(LightMouseEventArgs e)
        {
            if (_selectedItem != null)
            {
                // A non-string Tag yields null through the as cast.
                CommonUtils.OpenUrlSafe(_selectedItem.Tag as string);
            }
            base.MouseClick(e);
        }

        #endregion // User Input

        private void OnServiceProviderChanged(object sender, SolvaTraContextEventArgs args)
        {
            // Not activated only when a manager exists, reports empty, and the setting is not
            // true, defaulting to false.
            var isNotActivated = OutlookContext.Context.ProvidersManager != null && OutlookContext.Context.ProvidersManager.IsEmpty && !ConfigManager.IsSettingTrue(MachineSetting.IgnoreMinevioAccount, false);

            if (isNotActivated)
            {
                foreach (var item in _items)
                {
                    item.Visible = false;
                }
            }

            // Layout is invalidated only when visibility flips, avoiding needless relayouts on
            // repeated events.
            if (_accountAlertLabel.Visible != isNotActivated)
            {
                _accountAlertLabel.Visible = isNotActivated;
                InvalidateLayout(true, false);
            }
        }

        private void OnAccountAlertLabelClick(LightComponent control, LightMouseEventArgs e)
        {
            OutlookContext.Context.Invoke(this, new ManageServiceProvidersEventArgs(null));
        }

        protected override void Disposed()
        {
            // Unsubscribing drops the shared context's reference to this control.
            OutlookContext.Context.GetEventHolder<MinevioProvidersChangedEventArgs>().Event -= OnServiceProviderChanged;
            this._items.Clear();
            base.Disposed();
        }
    }
}
