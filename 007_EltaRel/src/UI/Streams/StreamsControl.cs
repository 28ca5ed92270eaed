/*
 * Builds a stream view panel: a header with the stream name dropdown, a gear menu and a close
 * button, and, for activity streams, All/Unread toggles, a type filter dropdown and an optional
 * participant textbox, above either a message or the stream list. User actions write filter state
 * into the StreamViewHandler and ask it to refresh asynchronously; results come back through
 * ShowStreamList or ShowMessage. UpdateFilterLabels derives the visibility, colours and text of
 * the filter controls from the handler's state, and Layout then stacks the header rows from the
 * top and gives the remaining height to the list. The control owns the current DiskImageCache,
 * replacing it on each ShowStreamList and disposing it in Clear.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using CommonUI;
using CommonUI.AutoComplete;
using CommonUI.GalleryImages;
using CommonUI.LightUi;
using CommonUI.Misc;
using SolvaTra.Common.Cache;
using SolvaTra.Common.Context;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;
using EltaRel.Components.Streams;
using Office.Common;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Strings;

namespace EltaRel.UI.Streams
{
    internal sealed class StreamsControl : LightContainer
    {
        /// <summary>
        /// Sentinel option value in the filter popup that is handled before the cast to
        /// StreamTypeFilter. Choosing it reveals the participant textbox instead of changing
        /// FilterByType.
        /// </summary>
        private const int PeopleFilter = -1;
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly StreamViewHandler _handler;
        private readonly LightLabel _message;
        private readonly LightImage _streamImage;
        private readonly LightLabelWithImage _streamLabel;
        private readonly LightLabelWithImage _filterDropdown;
        private readonly PeoplePlacesTextBox _peopleFilterTextbox;
        private readonly LightImage _actionsImage;
        private readonly LightImage _closeImage;
        private readonly LightLabel _filterAllLabel;
        private readonly LightLabel _filterUnreadLabel;
        private readonly StreamsListControl _streamsList;
        /// <summary>
        /// Null until the first ShowStreamList and again after Clear; handed to the list so it can
        /// load item images.
        /// </summary>
        private DiskImageCache _imageCache;
        /// <summary>
        /// Set when the user picks the participants option; the textbox shows only while this is
        /// true and the stream source is Activity.
        /// </summary>
        private bool _showPeopleFiltering;

        /// <summary>
        /// Light components are registered with AddChildControl and drawn by the container. The
        /// participant textbox and the streams list are full WinForms controls, so they are added
        /// to the control collections directly, which lets them take focus and keyboard input.
        /// </summary>
        public StreamsControl(Control region, StreamViewHandler handler) : base(region, true)
        {
            ArgChecker.AssertArgNotNull(handler, "handler");
            _handler = handler;
            _message = new LightLabel(null, RenderUtils.Segoe10, RenderUtils.BlackColor);
            _message.Format = TextFormatFlags.WordBreak;
            AddChildControl(_message);
            _streamImage = new LightImage(StreamsImages.Stream, false);
            AddChildControl(_streamImage);
            _streamLabel = new LightLabelWithImage(null, RenderUtils.Segoe10, RenderUtils.LinkBlueColor, CommonUI.Properties.CachedResources.ArrowDown, true);
            _streamLabel.HoverFont = RenderUtils.Segoe10Underline;
            _streamLabel.ImageOnRight = true;
            _streamLabel.LabelImageMargin = -1;
            _streamLabel.Click += OnStreamSelectClick;
            AddChildControl(_streamLabel);
            _filterDropdown = new LightLabelWithImage(OStrings.Streams_Filter, RenderUtils.Segoe10, RenderUtils.BlackColor, CommonUI.Properties.CachedResources.ArrowDown, true);
            _filterDropdown.HoverFont = RenderUtils.Segoe10Underline;
            _filterDropdown.ImageOnRight = true;
            _filterDropdown.LabelImageMargin = -1;
            _filterDropdown.Click += OnFilterDropdownClick;
            AddChildControl(_filterDropdown);
            _peopleFilterTextbox = new PeoplePlacesTextBox();
            _peopleFilterTextbox.SearchMode = PeoplePlacesSearchMode.People;
            _peopleFilterTextbox.InfoText = OStrings.Streams_FilterParticipantsTextbox;
            _peopleFilterTextbox.AllowMultiplePeopleSelect = false;
            _peopleFilterTextbox.ItemsChanged += OnPeopleFilterTextboxItemsChanged;
            _peopleFilterTextbox.TextboxKeyDown += OnPeopleFilterTextboxKeyDown;
            region.Controls.Add(_peopleFilterTextbox);
            _actionsImage = new LightImage(Common13Images.Gear, true);
            _actionsImage.Click += OnActionsImageClick;
            AddChildControl(_actionsImage);
            _closeImage = new LightImage(Common13Images.Close, true);
            _closeImage.Click += OnCloseImageClick;
            AddChildControl(_closeImage);
            _filterAllLabel = new LightLabel(OStrings.Streams_FilterAll, RenderUtils.Segoe10, RenderUtils.BlackColor, true);
            _filterAllLabel.HoverFont = RenderUtils.Segoe10Underline;
            _filterAllLabel.Click += OnFilterAllLabelClick;
            AddChildControl(_filterAllLabel);
            _filterUnreadLabel = new LightLabel(OStrings.Streams_FilterUnread, RenderUtils.Segoe10, RenderUtils.BlackColor, true);
            _filterUnreadLabel.HoverFont = RenderUtils.Segoe10Underline;
            _filterUnreadLabel.Click += OnFilterUnreadLabelClick;
            AddChildControl(_filterUnreadLabel);
            _streamsList = new StreamsListControl(handler);
            _streamsList.KeyDown += OnStreamsListKeyDown;
            _parent.Controls.Add(_streamsList);
        }

        /// <summary>
        /// Pass invalidate false to defer the relayout when the caller will invalidate later.
        /// </summary>
        public void SetStreamName(string name, bool invalidate = true)
        {
            _streamLabel.Text = name;
            // Hands the handler's current Provider to the textbox each time a stream is named, so
            // participant search uses it.
            _peopleFilterTextbox.ServiceProvider = _handler.Provider;
            // The new stream may have a different source, which decides whether the filter
            // controls are visible.
            UpdateFilterLabels();
            if (invalidate)
                InvalidateLayout();
        }

        /// <summary>
        /// Swaps the list for a text message; the list is emptied as well as hidden. An empty or
        /// null text fails the argument assertion.
        /// </summary>
        public void ShowMessage(string text)
        {
            ArgChecker.AssertArgNotNullOrEmpty(text, "text");
            _streamsList.Clear();
            _streamsList.Visible = false;
            _message.Visible = true;
            _message.Text = text;
            InvalidateLayout();
        }

        public void ShowStreamList(List<JsonObject> streamItems, bool hasMore)
        {
            // The previous cache is disposed before a fresh one is fetched, so each displayed list
            // uses its own cache.
            _imageCache.SafeDispose();
            _imageCache = SolvaTraContext.Context.ImageCacheManager.GetCache();
            _streamsList.ShowStreamList(streamItems, _imageCache, hasMore);
            _streamsList.Visible = true;
            _message.Visible = false;
            // Focus goes to the list so keyboard navigation works right after results arrive.
            _streamsList.Focus();
            UpdateFilterLabels();
            InvalidateLayout(true, true);
        }

        /// <summary>
        /// Resets the view to no type filter and no participant filter and releases the image
        /// cache. FilterUnread and the stream name are left as they are.
        /// </summary>
        public void Clear()
        {
            _showPeopleFiltering = false;
            _handler.FilterByType = StreamTypeFilter.None;
            _streamsList.Clear();
            _peopleFilterTextbox.ClearText();
            _peopleFilterTextbox.ClearItems();
            _message.Visible = false;
            _imageCache.SafeDispose();
            _imageCache = null;
        }

        #region Events

        /// <summary>
        /// Opens a popup of the user's streams. Picking one runs on the form thread via
        /// InvokeFormAsync, clears this control and then asks the handler to show the chosen
        /// stream.
        /// </summary>
        private void OnStreamSelectClick(LightComponent component, LightMouseEventArgs e)
        {
            _log.Debug("Show user streams popup...");
            var popup = new PopupListDropDown<UserStream>((index, stream) =>
            {
                SolvaTraContext.Context.InvokeFormAsync(() =>
                {
                    Clear();
                    _handler.ShowStreamAsync(stream);
                });
            });
            popup.MaximumSize = HiDpiUtils.ScaleValue(new Size(220, 250));
            // GetUserStreamsAsync may return a list at once; when it returns null, the callback
            // fills in the options later or, on a null result, shows a server failure message.
            var streamsList = _handler.GetUserStreamsAsync(streamsResult =>
            {
                if (streamsResult != null)
                {
                    SetUserStreamsPopupOptions(popup, streamsResult);
                }
                else
                {
                    popup.ShowMessage(GStrings.G_FailedDataFromServer);
                }
            });

            if (streamsList != null)
            {
                SetUserStreamsPopupOptions(popup, streamsList);
            }
            else
            {
                // Placeholder until the async callback replaces it with options or an error.
                popup.ShowMessage(GStrings.G_Loading);
            }

            // Anchors the popup under the stream label's left edge with a 3 px gap.
            popup.ShowPopup(GetParentControl(), _streamLabel.LeftDeep, _streamLabel.BottomDeepScroll + 3);
        }

        /// <summary>
        /// Every stream gets the same stream icon; an empty sequence gives the popup an empty
        /// option list.
        /// </summary>
        private static void SetUserStreamsPopupOptions(PopupListDropDown<UserStream> popup, IEnumerable<UserStream> streamsList)
        {
            var options = new List<ListItem<UserStream>>();
            foreach (var s in streamsList)
            {
                options.Add(new ListItem<UserStream>(StreamsImages.Stream, s));
            }

            popup.SetOptions(options);
        }

        /// <summary>
        /// Each option carries an int value: either a StreamTypeFilter cast to int, or
        /// PeopleFilter.
        /// </summary>
        private void OnFilterDropdownClick(LightComponent component, LightMouseEventArgs e)
        {
            _log.Debug("Show Alias popup...");
            var popup = new PopupListDropDown<int>((index, filter) =>
            {
                SolvaTraContext.Context.InvokeFormAsync(() =>
                {
                    // The participants choice only reveals and focuses the textbox. No refresh
                    // happens here; it happens once a person is picked and ItemsChanged fires.
                    if (filter == PeopleFilter)
                    {
                        _showPeopleFiltering = true;
                        UpdateFilterLabels();
                        _peopleFilterTextbox.Focus();
                        InvalidateUi(false);
                        return;
                    }

                    // Reached only for real enum values, so the cast back is valid for every
                    // option offered below.
                    _handler.FilterByType = (StreamTypeFilter)filter;
                    // Choosing All items while the textbox is shown hides it and drops the chosen
                    // person from the textbox.
                    if (_handler.FilterByType == StreamTypeFilter.None && _showPeopleFiltering)
                    {
                        _showPeopleFiltering = false;
                        _peopleFilterTextbox.ClearItems();
                        UpdateFilterLabels();
                    }
                    // Runs for every non-participant choice, including a re-pick of the current
                    // type.
                    _handler.RefreshStreamAsync();
                });
            });

            var options = new List<ListItem<int>>();
            options.Add(new ListItem<int>(StreamsImages.Mentions, OStrings.Streams_FilterDropMentions, (int)StreamTypeFilter.Mentions));
            options.Add(new ListItem<int>(StreamsImages.Messages, OStrings.Streams_FilterDropMessages, (int)StreamTypeFilter.Messages));
            options.Add(new ListItem<int>(StreamsImages.Shares, OStrings.Streams_FilterDropShares, (int)StreamTypeFilter.Shares));
            options.Add(new ListItem<int>(StreamsImages.User, OStrings.Streams_FilterDropParticipants, PeopleFilter));
            options.Add(new ListItem<int>(StreamsImages.All, OStrings.Streams_FilterDropAllItems, (int)StreamTypeFilter.None));
            popup.SetOptions(options);
            popup.ShowPopup(GetParentControl(), _filterDropdown.LeftDeep, _filterDropdown.BottomDeepScroll + 3);
        }

        /// <summary>
        /// The textbox allows one person, so Items[0] is the whole selection. When the items become
        /// empty, a refresh is requested only if a person was filtering before, which avoids a
        /// redundant reload.
        /// </summary>
        private void OnPeopleFilterTextboxItemsChanged()
        {
            if (!_peopleFilterTextbox.Items.IsNullOrEmpty())
            {
                _handler.FilterPerson = (MinevioPerson)(object)_peopleFilterTextbox.Items[0];
                _handler.RefreshStreamAsync();
            }
            else if (_handler.FilterPerson != null)
            {
                _handler.FilterPerson = null;
                _handler.RefreshStreamAsync();
            }
        }


        /// <summary>
        /// The callback's index matches the option order built below. Index 1 exists only for
        /// Activity streams, where Mark all read is appended, so other sources offer just Refresh.
        /// </summary>
        private void OnActionsImageClick(LightComponent component, LightMouseEventArgs e)
        {
            var popup = new PopupListDropDown<string>((i, s) =>
            {
                if (i == 0)
                {
                    _handler.RefreshStreamAsync();
                }
                else if (i == 1)
                {
                    _handler.MarkAllRead();
                    // The handler marks items read and the list updates its own display to match.
                    _streamsList.MarkAllRead();
                }
            });

            var options = new List<string>();
            options.Add(OStrings.Streams_ActionRefresh);
            if (_handler.CurrentStream.Source == StreamSource.Activity)
            {
                options.Add(OStrings.Streams_ActionMarkAllRead);
            }
            popup.SetOptions(options);
            popup.ShowPopup(GetParentControl(), _actionsImage.LeftDeep, _actionsImage.BottomDeepScroll + 2);
        }

        private void OnCloseImageClick(LightComponent component, LightMouseEventArgs e)
        {
            _handler.CloseView();
        }

        /// <summary>
        /// Does nothing when All is already active; the active label also has HandleMouse turned
        /// off by UpdateFilterLabels.
        /// </summary>
        private void OnFilterAllLabelClick(LightComponent component, LightMouseEventArgs e)
        {
            if (_handler.FilterUnread)
            {
                UpdateFilterLabels();
                _handler.FilterUnread = false;
                _handler.RefreshStreamAsync();
            }
        }

        /// <summary>
        /// Mirror of the All handler: acts only when switching from All to Unread.
        /// </summary>
        private void OnFilterUnreadLabelClick(LightComponent component, LightMouseEventArgs e)
        {
            if (!_handler.FilterUnread)
            {
                UpdateFilterLabels();
                _handler.FilterUnread = true;
                _handler.RefreshStreamAsync();
            }
        }

        /// <summary>
        /// Filter controls exist only for Activity streams. The active toggle is black and ignores
        /// the mouse, and the other is a blue link. For example, FilterUnread true makes All blue
        /// and clickable and Unread black. The dropdown text names the current type filter, and any
        /// value outside the four handled cases throws.
        /// </summary>
        private void UpdateFilterLabels()
        {
            _filterAllLabel.Visible = _handler.CurrentStream.Source == StreamSource.Activity;
            _filterUnreadLabel.Visible = _filterDropdown.Visible = _filterAllLabel.Visible;
            // Needs both the Activity source and a prior participants pick.
            _peopleFilterTextbox.Visible = _filterAllLabel.Visible && _showPeopleFiltering;
            _filterAllLabel.HandleMouse = _handler.FilterUnread;
            _filterUnreadLabel.HandleMouse = !_handler.FilterUnread;
            _filterAllLabel.Color = _handler.FilterUnread ? RenderUtils.LinkBlueColor : RenderUtils.BlackColor;
            _filterUnreadLabel.Color = _handler.FilterUnread ? RenderUtils.BlackColor : RenderUtils.LinkBlueColor;

            switch (_handler.FilterByType)
            {
                case StreamTypeFilter.None:
                    _filterDropdown.Text = OStrings.Streams_Filter;
                    break;
                case StreamTypeFilter.Messages:
                    _filterDropdown.Text = OStrings.Streams_FilterMessages;
                    break;
                case StreamTypeFilter.Mentions:
                    _filterDropdown.Text = OStrings.Streams_FilterMentions;
                    break;
                case StreamTypeFilter.Shares:
                    _filterDropdown.Text = OStrings.Streams_FilterShares;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(_handler.FilterByType.ToString());
            }
        }

        /// <summary>
        /// Shift+Tab from the list jumps back to the participant textbox, but only while it is
        /// shown.
        /// </summary>
        private void OnStreamsListKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Shift && e.KeyCode == Keys.Tab && _peopleFilterTextbox.Visible)
            {
                _peopleFilterTextbox.Focus();
            }
        }

        /// <summary>
        /// Tab from the textbox moves focus to the list; marking it handled stops the textbox from
        /// processing the key itself.
        /// </summary>
        private void OnPeopleFilterTextboxKeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Tab)
            {
                _streamsList.Focus();
                e.Handled = true;
            }
        }

        #endregion

        /// <summary>
        /// Fills the header band, draws a separator just above the list and frames the participant
        /// textbox. For Office version 12 it also draws an outer border, which Layout offsets
        /// children to clear.
        /// </summary>
        protected override void PaintBackground(Graphics g, Rectangle clipRectangle)
        {
            g.FillRectangle(Brushes.WhiteSmoke, 0, 2, Width, _streamLabel.Height + HiDpiUtils.ScaleValue(10));
            g.DrawLine(RenderUtils.BorderPen, 0, _streamsList.Top - 1, Width, _streamsList.Top - 1);
            if (_peopleFilterTextbox.Visible)
            {
                g.DrawRectangle(RenderUtils.BorderPen, _peopleFilterTextbox.Left - 1, _peopleFilterTextbox.Top - 1, _peopleFilterTextbox.Width + 1, _peopleFilterTextbox.Height + 1);
            }

            if (OutlookContext.Context.OfficeVersion == 12)
            {
                g.DrawRectangle(ThemeHelper.GetBorderPen2007(), LeftDeep, TopDeepScroll, Width - 1, Height);
            }
        }

        /// <summary>
        /// Skipped while the parent is hidden. Otherwise it positions controls top-down, tracking
        /// the lowest header row in activeControlsBottom so that the list or message starts below
        /// it.
        /// </summary>
        protected override void Layout()
        {
            if (!_parent.Visible)
                return;

            Size = _parent.Size;

            // One extra pixel of inset on Office version 12 keeps children inside the border drawn
            // in PaintBackground.
            int borderDelta = OutlookContext.Context.OfficeVersion == 12 ? 1 : 0;

            _streamImage.Location = new Point(HiDpiUtils.ScaleValue(6) + borderDelta, HiDpiUtils.ScaleValue(6) + borderDelta + 1);
            // Centres the close icon on the label's height; for example, a 20 px label and a 16 px
            // icon place it 2 px below the stream image's top.
            _closeImage.Top = _streamImage.Top + (_streamLabel.Height - _streamImage.Height) / 2;
            _closeImage.Left = Width - _closeImage.Width - HiDpiUtils.ScaleValue(6) - borderDelta;
            _actionsImage.Top = _closeImage.Top;
            _actionsImage.Left = _closeImage.Left - _actionsImage.Width - HiDpiUtils.ScaleValue(8);
            _streamLabel.Location = new Point(_streamImage.Right + 3, HiDpiUtils.ScaleValue(6) + borderDelta);
            // The name label may grow only up to 2 px before the gear icon; PerformLayout then
            // measures it within that limit.
            _streamLabel.MaxWidth = _actionsImage.Left - _streamLabel.Left - 2;
            _streamLabel.PerformLayout();

            int activeControlsBottom = _streamLabel.Bottom;

            if (_filterAllLabel.Visible)
            {
                _filterAllLabel.Top = _streamLabel.Bottom + HiDpiUtils.ScaleValue(12);
                _filterAllLabel.Left = _streamImage.Left + HiDpiUtils.ScaleValue(4);
                _filterUnreadLabel.Top = _filterAllLabel.Top;
                _filterUnreadLabel.Left = _filterAllLabel.Right + HiDpiUtils.ScaleValue(8);
                // The dropdown gets the width left of the Unread label, and it must be laid out
                // before its width is used for right-alignment.
                _filterDropdown.MaxWidth = Width - _filterUnreadLabel.Right - 5 - 2 * borderDelta;
                _filterDropdown.PerformLayout();
                _filterDropdown.Top = _filterAllLabel.Top;
                // Right-aligns the dropdown 4 scaled px inside the close icon's right edge.
                _filterDropdown.Left = _closeImage.Right - HiDpiUtils.ScaleValue(4) - _filterDropdown.Width;

                activeControlsBottom = _filterAllLabel.Bottom;

                if (_peopleFilterTextbox.Visible)
                {
                    _peopleFilterTextbox.Left = _filterAllLabel.Left + 2;
                    _peopleFilterTextbox.Top = activeControlsBottom + HiDpiUtils.ScaleValue(5);
                    // Uses equal margins on both sides; for example, with Width 300, Left 12 and
                    // no border, the width is 276.
                    _peopleFilterTextbox.Width = Width - _peopleFilterTextbox.Left * 2 - 2 * borderDelta;
                    activeControlsBottom = _peopleFilterTextbox.Bottom;
                }
            }

            // The list fills from below the header to the bottom, inset by the border on both
            // sides.
            _streamsList.Location = new Point(borderDelta, activeControlsBottom + HiDpiUtils.ScaleValue(6));
            _streamsList.Size = new Size(Width - 2 * borderDelta, Height - _streamsList.Top);

            // When a message is shown it is wrapped to nearly the full width, placed 20 scaled px
            // below the header and centred horizontally. The list is laid out only when no message
            // is shown.
            if (_message.Visible)
            {
                _message.MaxWidth = Width - HiDpiUtils.ScaleValue(4);
                _message.PerformLayout();
                _message.Top = activeControlsBottom + HiDpiUtils.ScaleValue(20);
                _message.Left = (Width - _message.Width) / 2 + 3;
            }
            else
            {
                _streamsList.PerformLayout();
            }
        }
    }
}
