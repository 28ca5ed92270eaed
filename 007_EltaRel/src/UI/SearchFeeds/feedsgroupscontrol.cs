/*
 * Arranges up to six result groups (contacts, emails, appointments, attachments, Minevio, tasks)
 * inside a scrolling viewer, stacked top to bottom, or shows only one group while it is expanded.
 * Either UpdateData overload fills the groups and stores a bool in each group's Tag recording
 * whether it has items; SwitchExpandedGroup combines those flags with the expanded state to set
 * visibility. Header clicks toggle expansion, selecting an item in one group clears the others,
 * and arrow keys carry the selection from group to group in a fixed order. Layout either stacks
 * the visible groups or centres a status label when nothing was found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using CommonUI;
using CommonUI.LightUi;
using CommonUI.Misc;
using SolvaTra.Common.Config;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Objects.SearchResults;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Win32;
using SolvaTra.Outlook.Common.Strings;
using EltaRel.UI.Search;

namespace EltaRel.UI.SearchFeeds
{
    /// <summary>
    /// This group's control
    /// </summary>
    internal sealed class FeedsGroupsControl : LightContainer
    {
        /// <summary>
        /// The message to show in the middle of the list - saying there are no results
        /// </summary>
        private readonly LightLabel _messageLabel;

        /// <summary>
        /// The contact item
        /// </summary>
        private FeedsGroupControl _contactsGroup;

        /// <summary>
        /// The email item
        /// </summary>
        private FeedsGroupControl _emailsGroup;

        /// <summary>
        /// The appointment item
        /// </summary>
        private FeedsGroupControl _appointmentsGroup;

        /// <summary>
        /// The attachment item
        /// </summary>
        private FeedsGroupControl _attachmentsGroup;

        /// <summary>
        /// The Minevio item
        /// </summary>
        private FeedsGroupControl _minevioGroup;

        /// <summary>
        /// The Producteev item
        /// </summary>
        private FeedsGroupControl _producteevTasksGroup;

        /// <summary>
        /// The expanded group control
        /// </summary>
        private FeedsGroupControl _expandedGroup;

        /// <summary>
        /// The search feeds data
        /// </summary>
        private ICollection<SearchResultsFeedsData> _searchResultsFeeds;

        /// <summary>
        ///     Raised when the expanded group changes
        /// </summary>
        public event Action<int> ExpandedGroupChanged;

        /// <summary>
        /// Ctor
        /// </summary>
        public FeedsGroupsControl(Control parent, IntPtr explorerHandle)
            : base(parent)
        {
            // Init gives every group a MaxItems of 4; the assignments below then set per-group
            // limits for this form, while the parentless constructor keeps 4 for all groups.
            Init(explorerHandle, true);

            _contactsGroup.MaxItems = 2;
            _emailsGroup.MaxItems = 8;
            _attachmentsGroup.MaxItems = 3;
            _appointmentsGroup.MaxItems = 3;
            _minevioGroup.MaxItems = 6;
            _producteevTasksGroup.MaxItems = 8;

            // Only this constructor creates the label, so UpdateMessage and Layout must null-check
            // it; an instance built with the other constructor never shows a status message.
            _messageLabel = new LightLabel(null, RenderUtils.Segoe9, RenderUtils.LightBlackColor) { Visible = false };
            AddChildControl(_messageLabel);
        }

        /// <summary>
        /// Ctor
        /// </summary>
        public FeedsGroupsControl(IntPtr explorerHandle)
            : base(false)
        {
            // _messageLabel stays null here, so UpdateMessage does nothing and Layout always
            // stacks groups or shows the expanded one.
            Init(explorerHandle, false);
        }

        /// <summary>
        /// Gets or sets the expanded group index
        /// </summary>
        public int ExpandedGroupIndex
        {
            // -1 means no group is expanded; 0 to 5 follow the order used in GetGroupByIndex.
            get { return GetExpandedGroupIndex(); }
            // Assigning the index of the group that is already expanded collapses it, because
            // SwitchExpandedGroup toggles; for example, with emails expanded, setting 1 returns
            // the index to -1. An index outside 0 to 5 resolves to the expanded group and so also
            // collapses it.
            set { SwitchExpandedGroup(GetGroupByIndex(value), true); }
        }

        /// <summary>
        /// Updates the data
        /// </summary>
        public void UpdateData(ICollection<SearchResultItem> feeds)
        {
            // This overload refreshes only the email, attachment and appointment groups; the
            // contact, Minevio and task groups keep their previous data and Tag flags.
            List<SearchResultItem> emailItems = feeds.Where(item => item.Type == SocialDataTypes.EmailItem).ToList();
            List<SearchResultItem> attachmentItems = feeds.Where(item => item.Type == SocialDataTypes.AttachmentItem).ToList();
            List<SearchResultItem> appointmentItems = feeds.Where(item => item.Type == SocialDataTypes.AppointmentItem).ToList();

            // The chained assignment stores the same "has items" flag in Tag and Visible; the
            // visibility is recomputed by SwitchExpandedGroup below anyway.
            _emailsGroup.Tag = (_emailsGroup.Visible = emailItems.Count > 0);
            _attachmentsGroup.Tag = (_attachmentsGroup.Visible = attachmentItems.Count > 0);
            _appointmentsGroup.Tag = (_appointmentsGroup.Visible = appointmentItems.Count > 0);

            _emailsGroup.UpdateData(emailItems);
            _attachmentsGroup.UpdateData(attachmentItems);
            _appointmentsGroup.UpdateData(appointmentItems);

            // Passing the current expanded group collapses it (a toggle), and passing null only
            // recomputes visibility, so after this call no group is expanded. The status message
            // is still computed from the collection last passed to the other overload, and no
            // layout or repaint is requested here.
            SwitchExpandedGroup(_expandedGroup, false);
        }

        /// <summary>
        /// Updates the data
        /// </summary>
        public void UpdateData(ICollection<SearchResultsFeedsData> feeds)
        {
            // Kept so UpdateMessage can later decide whether any results, an ongoing search, or a
            // query exist.
            _searchResultsFeeds = feeds;

            // First throws InvalidOperationException if the collection lacks a contact, email,
            // attachment, appointment or Minevio entry; only the task entry is optional, and the task
            // group keeps its previous data when that entry is absent.
            SearchResultsFeedsData contactFeeds = feeds.First(data => data.Type == SocialDataTypes.MailContact);
            SearchResultsFeedsData emailFeeds = feeds.First(data => data.Type == SocialDataTypes.Mail);
            SearchResultsFeedsData attachmentFeeds = feeds.First(data => data.Type == SocialDataTypes.Attachment);
            SearchResultsFeedsData appointmentFeeds = feeds.First(data => data.Type == SocialDataTypes.Appointment);
            SearchResultsFeedsData minevioFeeds = feeds.First(data => data.Type == SocialDataTypes.File);
            SearchResultsFeedsData producteevTasks = feeds.FirstOrDefault(data => data.Type == SocialDataTypes.ProducteevTask);

            // Tag records "has items" independently of expansion so SwitchExpandedGroup can
            // restore the right groups when expansion is cleared later.
            _contactsGroup.Tag = (contactFeeds.Feeds.Count > 0);
            _emailsGroup.Tag = (emailFeeds.Feeds.Count > 0);
            _attachmentsGroup.Tag = (attachmentFeeds.Feeds.Count > 0);
            _appointmentsGroup.Tag = (appointmentFeeds.Feeds.Count > 0);
            _minevioGroup.Tag = (minevioFeeds.Feeds.Count > 0);
            _producteevTasksGroup.Tag = (producteevTasks != null && producteevTasks.Feeds.Count > 0);

            // Unlike the other overload, this one keeps the current expansion: every group is
            // hidden while one is expanded, and the expanded group is shown again after the data
            // is loaded.
            _contactsGroup.Visible = contactFeeds.Feeds.Count > 0 && _expandedGroup == null;
            _emailsGroup.Visible = emailFeeds.Feeds.Count > 0 && _expandedGroup == null;
            _attachmentsGroup.Visible = attachmentFeeds.Feeds.Count > 0 && _expandedGroup == null;
            _appointmentsGroup.Visible = appointmentFeeds.Feeds.Count > 0 && _expandedGroup == null;
            _minevioGroup.Visible = minevioFeeds.Feeds.Count > 0 && _expandedGroup == null;
            _producteevTasksGroup.Visible = producteevTasks != null && producteevTasks.Feeds.Count > 0 && _expandedGroup == null;

            _contactsGroup.UpdateData(contactFeeds);
            _emailsGroup.UpdateData(emailFeeds);
            _attachmentsGroup.UpdateData(attachmentFeeds);
            _appointmentsGroup.UpdateData(appointmentFeeds);
            _minevioGroup.UpdateData(minevioFeeds);

            // Without a task entry, the task group keeps its old items even though its Tag is now
            // false, which keeps it hidden.
            if (producteevTasks != null)
                _producteevTasksGroup.UpdateData(producteevTasks);

            if (_expandedGroup != null)
                _expandedGroup.Visible = true;

            // No viewer layout or invalidation happens here, unlike SwitchExpandedGroup with
            // invalidate set.
            UpdateMessage();
        }

        /// <summary>
        /// Clears the data
        /// </summary>
        public void ClearData()
        {
            // With no stored feeds, UpdateMessage keeps the status label hidden.
            _searchResultsFeeds = null;

            _contactsGroup.ClearData();
            _emailsGroup.ClearData();
            _appointmentsGroup.ClearData();
            _attachmentsGroup.ClearData();
            _minevioGroup.ClearData();
            _producteevTasksGroup.ClearData();
            // The Tag flags are not reset, so visibility still follows the last UpdateData call;
            // an expanded group is collapsed by the toggle.
            SwitchExpandedGroup(_expandedGroup, false);
        }

        /// <summary>
        /// Handle Key down events
        /// </summary>
        public void HandleKeyDown(VirtualKeys keyCode)
        {
            // While a group is expanded, only that group receives keys, with the same false flag
            // the helper passes when no neighbouring group exists.
            if (_expandedGroup != null)
            {
                _expandedGroup.HandleKeyDown(keyCode, false);
                return;
            }

            // The chain assumes at most one group holds a selection (see OnItemSelected): the
            // first group in order that has one handles the key. Down passes the group below as
            // the neighbour and any other key passes the group above, so Up from contacts has no
            // neighbour.
            bool keyHandled = HandleKeyDown(keyCode, _contactsGroup, keyCode == VirtualKeys.Down ? _emailsGroup : null);

            if (!keyHandled)
                keyHandled = HandleKeyDown(keyCode, _emailsGroup, keyCode == VirtualKeys.Down ? _appointmentsGroup : _contactsGroup);

            if (!keyHandled)
                keyHandled = HandleKeyDown(keyCode, _appointmentsGroup, keyCode == VirtualKeys.Down ? _attachmentsGroup : _emailsGroup);

            if (!keyHandled)
                keyHandled = HandleKeyDown(keyCode, _attachmentsGroup, keyCode == VirtualKeys.Down ? _minevioGroup : _appointmentsGroup);

            if (!keyHandled)
                keyHandled = HandleKeyDown(keyCode, _minevioGroup, keyCode == VirtualKeys.Down ? ConfigManager.IsSettingTrue(MachineSetting.NoTasksIntegration) ? null : _producteevTasksGroup : _attachmentsGroup);

            if (!keyHandled)
                keyHandled = HandleKeyDown(keyCode, _producteevTasksGroup, keyCode == VirtualKeys.Down ? null : _minevioGroup);

            // When no group holds a selection, Down starts the selection in the contacts group;
            // other keys are ignored.
            if (!keyHandled && keyCode == VirtualKeys.Down)
                _contactsGroup.HandleKeyDown(keyCode, true);
        }

        #region Private Methods

        /// <summary>
        /// Initializes the control
        /// </summary>
        private void Init(IntPtr explorerHandle, bool isSearchGroups)
        {
            // Init contacts groups
            _contactsGroup = new FeedsGroupControl(OStrings.O_SuperSearch_FeedGroup_Title_Contacts_Label, typeof(FeedContactItem), explorerHandle, isSearchGroups);
            // All six groups share the same two handlers, which tell the groups apart by the
            // instance passed in.
            _contactsGroup.HeaderClick += OnGroupHeaderClick;
            _contactsGroup.ItemSelected += OnItemSelected;
            _contactsGroup.MaxItems = 4;
            _contactsGroup.Visible = false;
            // Tag must hold a bool from the start because SwitchExpandedGroup unboxes it with a
            // cast, which would fail on a null Tag before any data arrives.
            _contactsGroup.Tag = false;
            AddChildControl(_contactsGroup);

            // Init emails group
            _emailsGroup = new FeedsGroupControl(OStrings.O_SuperSearch_FeedGroup_Title_Emails_Label, typeof(FeedEmailItem), explorerHandle, isSearchGroups);
            _emailsGroup.HeaderClick += OnGroupHeaderClick;
            _emailsGroup.ItemSelected += OnItemSelected;
            _emailsGroup.MaxItems = 4;
            _emailsGroup.Visible = false;
            _emailsGroup.Tag = false;
            AddChildControl(_emailsGroup);

            // Init appointments group
            _appointmentsGroup = new FeedsGroupControl(OStrings.O_SuperSearch_FeedGroup_Title_Appointments_Label, typeof(FeedItem), explorerHandle, isSearchGroups);
            _appointmentsGroup.HeaderClick += OnGroupHeaderClick;
            _appointmentsGroup.ItemSelected += OnItemSelected;
            _appointmentsGroup.MaxItems = 4;
            _appointmentsGroup.Visible = false;
            _appointmentsGroup.Tag = false;
            AddChildControl(_appointmentsGroup);

            // Init attachments group
            _attachmentsGroup = new FeedsGroupControl(OStrings.O_SuperSearch_FeedGroup_Title_Attachments_Label, typeof(FeedItem), explorerHandle, isSearchGroups);
            _attachmentsGroup.HeaderClick += OnGroupHeaderClick;
            _attachmentsGroup.ItemSelected += OnItemSelected;
            _attachmentsGroup.MaxItems = 4;
            _attachmentsGroup.Visible = false;
            _attachmentsGroup.Tag = false;
            AddChildControl(_attachmentsGroup);

            // Init Minevio group
            _minevioGroup = new FeedsGroupControl(OStrings.O_SuperSearch_FeedGroup_Title_Minevio_Label, typeof(FeedMinevioItem), explorerHandle, isSearchGroups);
            _minevioGroup.HeaderClick += OnGroupHeaderClick;
            _minevioGroup.ItemSelected += OnItemSelected;
            _minevioGroup.MaxItems = 4;
            _minevioGroup.Visible = false;
            _minevioGroup.Tag = false;
            AddChildControl(_minevioGroup);

            // Init producteev group
            _producteevTasksGroup = new FeedsGroupControl(OStrings.O_SuperSearch_FeedGroup_Title_ProducteevTasks_Label, typeof(FeedProducteevTaskItem), explorerHandle, isSearchGroups);
            _producteevTasksGroup.HeaderClick += OnGroupHeaderClick;
            _producteevTasksGroup.ItemSelected += OnItemSelected;
            _producteevTasksGroup.MaxItems = 4;
            _producteevTasksGroup.Visible = false;
            _producteevTasksGroup.Tag = false;
            AddChildControl(_producteevTasksGroup);
        }

        /// <summary>
        /// Group title clicked handler
        /// </summary>
        private void OnGroupHeaderClick(FeedsGroupControl groupControl)
        {
            // Clicking the header of the expanded group collapses it; clicking any other header
            // expands that group instead.
            SwitchExpandedGroup(groupControl, true);
        }

        /// <summary>
        /// An item was selected
        /// </summary>
        private void OnItemSelected(FeedsGroupControl groupControl)
        {
            // Clearing every other group keeps at most one selected item across the six groups,
            // which the key-navigation chain relies on.
            if (_contactsGroup != groupControl)
                _contactsGroup.ClearSelectedItem();

            if (_emailsGroup != groupControl)
                _emailsGroup.ClearSelectedItem();

            if (_appointmentsGroup != groupControl)
                _appointmentsGroup.ClearSelectedItem();

            if (_attachmentsGroup != groupControl)
                _attachmentsGroup.ClearSelectedItem();

            if (_minevioGroup != groupControl)
                _minevioGroup.ClearSelectedItem();

            if (_producteevTasksGroup != groupControl)
                _producteevTasksGroup.ClearSelectedItem();
        }

        /// <summary>
        /// Switched the currently expanded group
        /// </summary>
        private void SwitchExpandedGroup(FeedsGroupControl groupControl, bool invalidate)
        {
            // Works as a toggle. For example, if emails is expanded: passing emails leaves nothing
            // expanded, passing contacts expands contacts, and passing null collapses emails.
            FeedsGroupControl oldExpandedGroup = _expandedGroup;

            if (_expandedGroup != null)
            {
                _expandedGroup.Expanded = false;
                _expandedGroup = null;
            }

            if (groupControl != null && groupControl != oldExpandedGroup)
            {
                _expandedGroup = groupControl;
                _expandedGroup.Expanded = true;
            }

            // Every group is hidden while one is expanded; otherwise a group is visible only if
            // its Tag says it has items.
            _contactsGroup.Visible = _expandedGroup == null && (bool)_contactsGroup.Tag;
            _emailsGroup.Visible = _expandedGroup == null && (bool)_emailsGroup.Tag;
            _attachmentsGroup.Visible = _expandedGroup == null && (bool)_attachmentsGroup.Tag;
            _appointmentsGroup.Visible = _expandedGroup == null && (bool)_appointmentsGroup.Tag;
            _minevioGroup.Visible = _expandedGroup == null && (bool)_minevioGroup.Tag;
            _producteevTasksGroup.Visible = _expandedGroup == null && (bool)_producteevTasksGroup.Tag;

            if (_expandedGroup != null)
                _expandedGroup.Visible = true;

            // Assumes the parent is a ScrollableVerticalControl; any other parent makes the cast
            // throw. The scroll position returns to the top on every switch.
            ScrollableVerticalControl viewer = (ScrollableVerticalControl)GetParentControl();
            viewer.ScrollValue = 0;

            // The event fires on every call, even when nothing changed; for example, UpdateData
            // with no expansion raises it with -1.
            if (ExpandedGroupChanged != null)
                ExpandedGroupChanged(ExpandedGroupIndex);

            UpdateMessage();

            if (invalidate)
            {
                // The viewer is laid out before the repaint so the new height and scroll range are
                // in place when drawing.
                viewer.PerformLayout();
                InvalidateUi(true);
            }
        }

        /// <summary>
        /// Gets the group control by index
        /// </summary>
        private FeedsGroupControl GetGroupByIndex(int groupIdx)
        {
            // These indices must stay in step with GetExpandedGroupIndex and with the vertical
            // order used in Layout.
            switch (groupIdx)
            {
                case 0: return _contactsGroup;
                case 1: return _emailsGroup;
                case 2: return _appointmentsGroup;
                case 3: return _attachmentsGroup;
                case 4: return _minevioGroup;
                case 5: return _producteevTasksGroup;
            }

            // An unknown index falls back to the expanded group, so the ExpandedGroupIndex setter
            // then collapses it.
            return _expandedGroup;
        }

        /// <summary>
        /// Gets group's index
        /// </summary>
        private int GetExpandedGroupIndex()
        {
            // Inverse of GetGroupByIndex; -1 means no group is expanded.
            if (_expandedGroup == null)
                return -1;

            if (_expandedGroup == _contactsGroup)
                return 0;

            if (_expandedGroup == _emailsGroup)
                return 1;

            if (_expandedGroup == _appointmentsGroup)
                return 2;

            if (_expandedGroup == _attachmentsGroup)
                return 3;

            if (_expandedGroup == _minevioGroup)
                return 4;

            if (_expandedGroup == _producteevTasksGroup)
                return 5;

            return -1;
        }

        /// <summary>
        /// Updates the message
        /// </summary>
        private void UpdateMessage()
        {
            if (_messageLabel != null)
            {
                // Hidden by default; it is shown only when no group is expanded, feeds are stored,
                // and no entry has any item.
                _messageLabel.Visible = false;

                if (_expandedGroup == null && _searchResultsFeeds != null)
                {
                    bool hasResults = false;
                    bool inProgress = false;
                    string query = null;

                    // InProgress is true if any entry is still searching, while the query comes
                    // from the last entry enumerated. An empty collection leaves the query null
                    // and no results, which leads to the query check below.
                    foreach (SearchResultsFeedsData data in _searchResultsFeeds)
                    {
                        query = data.Query;
                        hasResults = hasResults || data.Feeds.Count > 0;
                        inProgress = inProgress || data.InProgress;
                    }

                    if (!hasResults)
                    {
                        _messageLabel.Visible = true;

                        // Priority order: an ongoing search shows the searching text, then an
                        // empty query shows the no-input text, and otherwise the no-results text
                        // is shown.
                        if (inProgress)
                            _messageLabel.Text = OStrings.O_SuperSearch_FeedGroup_Searching_Label;
                        else if (query.IsNullOrEmpty())
                            _messageLabel.Text = OStrings.O_SuperSearch_FeedGroup_NoInput_Label;
                        else
                            _messageLabel.Text = OStrings.O_SuperSearch_FeedGroup_MixedResults_NoResults_Label;
                    }
                }
            }
        }

        /// <summary>
        /// Search Layout
        /// </summary>
        protected override void Layout()
        {
            // When a group is expanded, it alone fills the width from the top, and this control's
            // height ends at its bottom.
            if (_expandedGroup != null)
            {
                _expandedGroup.Top = 0;
                _expandedGroup.Width = Width;
                _expandedGroup.PerformLayout();

                Height = _expandedGroup.Bottom;
                return;
            }

            // The label is centred but never starts closer than 2 to the left edge. For example, a
            // width of 300 and a label of 120 gives Left 90; a width of 100 and a label of 120
            // gives -10, which becomes 2.
            if (_messageLabel != null && _messageLabel.Visible)
            {
                _messageLabel.MaxWidth = Width;
                _messageLabel.PerformLayout();

                _messageLabel.Top = HiDpiUtils.ScaleValue(6);
                _messageLabel.Left = Math.Max((Width - _messageLabel.Width) / 2, 2);

                Height = _messageLabel.Bottom + 2;
                return;
            }

            // Groups are stacked from y = 1 with a DPI-scaled gap of 4 after each visible group,
            // and hidden groups take no space. For example, at 100% scale, contacts ending at 50
            // puts emails at 54. If no group is visible, the height becomes 1.
            int y = 1;

            // Position contacts
            if (_contactsGroup.Visible)
            {
                _contactsGroup.Top = y;
                _contactsGroup.Width = Width;
                _contactsGroup.PerformLayout();

                y = _contactsGroup.Bottom + HiDpiUtils.ScaleValue(4);
            }

            // Position emails
            if (_emailsGroup.Visible)
            {
                _emailsGroup.Top = y;
                _emailsGroup.Width = Width;
                _emailsGroup.PerformLayout();

                y = _emailsGroup.Bottom + HiDpiUtils.ScaleValue(4);
            }

            // Position appointment group
            if (_appointmentsGroup.Visible)
            {
                _appointmentsGroup.Top = y;
                _appointmentsGroup.Width = Width;
                _appointmentsGroup.PerformLayout();

                y = _appointmentsGroup.Bottom + HiDpiUtils.ScaleValue(4);
            }

            // Position attachment group
            if (_attachmentsGroup.Visible)
            {
                _attachmentsGroup.Top = y;
                _attachmentsGroup.Width = Width;
                _attachmentsGroup.PerformLayout();

                y = _attachmentsGroup.Bottom + HiDpiUtils.ScaleValue(4);
            }

            // Position Minevio group
            if (_minevioGroup.Visible)
            {
                _minevioGroup.Top = y;
                _minevioGroup.Width = Width;
                _minevioGroup.PerformLayout();

                y = _minevioGroup.Bottom + HiDpiUtils.ScaleValue(4);
            }

            // Position producteev tasks group
            if (_producteevTasksGroup.Visible)
            {
                _producteevTasksGroup.Top = y;
                _producteevTasksGroup.Width = Width;
                _producteevTasksGroup.PerformLayout();

                // No gap is added after the last group, so the height ends exactly at its bottom.
                y = _producteevTasksGroup.Bottom;
            }

            Height = y;
        }

        /// <summary>
        /// Handle key down events by the group
        /// </summary>
        private static bool HandleKeyDown(VirtualKeys keyCode, FeedsGroupControl group, FeedsGroupControl nextGroup)
        {
            // Returns true only when this group held the selection, which means the key is
            // consumed. If the group no longer has a selected item after handling the key and a
            // neighbour exists, the neighbour receives the same key with true. For example, Down
            // on the last email moves the selection into appointments.
            if (group.SelectedItemIdx > -1)
            {
                group.HandleKeyDown(keyCode, nextGroup != null);

                if (group.SelectedItemIdx < 0 && nextGroup != null)
                    nextGroup.HandleKeyDown(keyCode, true);

                return true;
            }
            return false;
        }

        #endregion
    }
}
