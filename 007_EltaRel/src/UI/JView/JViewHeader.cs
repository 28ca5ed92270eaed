/*
 * Renders the header of a detail view for one item: its icon, title, container, visibility text,
 * outcomes, author, creation date and a row of actions. SetJViewItem fills every child control
 * from an IJViewJson. ClearJViewItem hides them all and shows a loading circle instead. Layout
 * then stacks the visible children top to bottom, sets the header's Height, and PaintBackground
 * draws the bands and separators around them. Click handlers read the shared _jViewItem field and
 * pass all real work to IJViewActions. The task item kind (ProducteevJViewJson) adds status,
 * priority and inline title editing, each updated on screen first and rolled back if the call
 * fails.
 */
#region Imports

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

using CommonUI;
using CommonUI.AutoComplete;
using CommonUI.GalleryImages;
using CommonUI.JView;
using CommonUI.LightUi;
using CommonUI.Misc;
using CommonUI.Outcomes;
using CommonUI.Properties;
using SolvaTra.Common.Cache;
using SolvaTra.Common.Context;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Objects.Producteev;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;
using EltaRel.Components.JView.JsonWrap;
using EltaRel.UI.Producteev;
using SolvaTra.Outlook.Common.Strings;

#endregion

namespace EltaRel.UI.JView
{
    internal sealed class JViewHeader : LightContainer
    {
        #region Private members

        /// <summary>
        /// Most name slots the visibility label shows. With more participants than this, the last
        /// slot becomes an "others" count and its link opens a dropdown of the rest.
        /// </summary>
        private const int ConversationUsersLimit = 5;
        /// <summary>
        /// Receives every user action (share, like, outcomes, task updates, reload). Layout also
        /// reads its ProducteevHandler busy flags.
        /// </summary>
        private readonly IJViewActions _jViewActions;
        /// <summary>
        /// Default item icon. It is hidden for task items and when an external object icon replaces
        /// it. Layout still uses its bounds as the anchor for most other children.
        /// </summary>
        private readonly LightImage _iconImage;
        private readonly LightImage _externalObjectImage;
        private readonly LightLabel _taskStatusIcon;
        private readonly LightLabel _producteevTaskPriority;
        private readonly ViewAsEmailButton _viewAsMailButton;
        private readonly LightImageAnimated _loadingCircleImage;
        private readonly LightLabel _titleLabel;
        private readonly LightLabelLinkLabel _containerLabel;
        private readonly LightLabel _minevioInstanceLabel;
        private readonly LightLabelLinkLabel _visibilityLabel;
        private readonly OutcomeItemList _outcomeItemList;
        private readonly LightImage _externalUserImage;
        private readonly LightLabel _externalUserLabel;
        private readonly LightLabelLinkLabel _authorLabel;
        private readonly LightLabel _createdTimeLabel;
        private readonly LightImage _scrollToTopImage;
        private readonly LightLabel _shareLabel;
        private readonly LightImage _shareImage;
        private readonly LightLabel _sharedNavigationLabel;
        private readonly LightImage _sharedNavigationImage;
        private readonly LightLabel _likeLabel;
        private readonly LightLabel _likeCountLabel;
        private readonly LightImage _likeImage;
        private readonly LightLabel _addToCalendarLabel;
        private readonly LightImage _addToCalendarImage;
        private readonly LightImage _moreActionsImage;
        /// <summary>
        /// Item currently shown. It is null after ClearJViewItem or disposal. Every click handler
        /// reads this field rather than a value captured when the item was set.
        /// </summary>
        private IJViewJson _jViewItem;
        /// <summary>
        /// Loading state requested through ShowHeaderItems or SetControlsVisibility. Layout
        /// combines it with the handler's busy flags to decide whether the loading circle shows.
        /// </summary>
        private bool _showLoadingCircle;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds every child control once and wires its click handler. Which children are visible,
        /// and what they contain, is decided later by SetJViewItem and Layout.
        /// </summary>
        public JViewHeader(Control parent, IJViewActions jViewActions)
            : base(parent)
        {
            // The actions object is required because the constructor's handlers and Layout
            // dereference it without further checks.
            ArgChecker.AssertArgNotNull(jViewActions, "jViewActions");
            _jViewActions = jViewActions;

            _iconImage = new LightImage(MinevioBigIconsImages.GalleryImage);
            // Sizes are given at 96-DPI values and scaled, so 24x24 grows on high-DPI screens. The
            // same applies to every HiDpiUtils.ScaleValue call below.
            _iconImage.Size = HiDpiUtils.ScaleValue(new Size(24, 24));
            AddChildControl(_iconImage);

            _externalObjectImage = new LightImage();
            _externalObjectImage.SizeMode = LightImageSizeMode.AutoSize;
            _externalObjectImage.Size = HiDpiUtils.ScaleValue(new Size(24, 24));
            AddChildControl(_externalObjectImage);

            // The status icon is a glyph drawn from a symbol font. Its text and colour are
            // replaced per item in SetJViewItem and on each toggle.
            _taskStatusIcon = new LightLabel(ProducteevFontCharacters.Checked.ToString(CultureInfo.InvariantCulture), RenderUtils.ProducteevFont18, default(Color), true);
            _taskStatusIcon.Click += OnTaskStatusClick;
            AddChildControl(_taskStatusIcon);

            _producteevTaskPriority = new LightLabel(ProducteevFontCharacters.Star.ToString(CultureInfo.InvariantCulture), RenderUtils.ProducteevFont13, default(Color), true);
            _producteevTaskPriority.Click += OnTaskPriorityClick;
            AddChildControl(_producteevTaskPriority);

            _viewAsMailButton = new ViewAsEmailButton();
            _viewAsMailButton.Click += OnViewAsMailClick;
            AddChildControl(_viewAsMailButton);

            _loadingCircleImage = new LightImageAnimated(CachedResources.LoadingCircle);
            AddChildControl(_loadingCircleImage);

            _titleLabel = new LightLabel(null, RenderUtils.Segoe13, RenderUtils.BlackColor, true);
            // The title wraps by word and ends with an ellipsis once it reaches the MaxHeight set
            // in Layout.
            _titleLabel.Format = TextFormatFlags.EndEllipsis | TextFormatFlags.TextBoxControl | TextFormatFlags.WordBreak;
            _titleLabel.HoverFont = RenderUtils.Segoe13Underline;
            _titleLabel.Click += OnTitleLabelClick;
            AddChildControl(_titleLabel);

            // The container link label's Tag holds the container URL. SetJViewItem sets it and
            // OnContainerLabelClick opens it.
            _containerLabel = new LightLabelLinkLabel(RenderUtils.Segoe8, RenderUtils.BlackColor, RenderUtils.Segoe8, RenderUtils.LinkBlueColor);
            _containerLabel.HoverFont = RenderUtils.Segoe8Underline;
            _containerLabel.ShowTooltipOnTrimmedText = true;
            _containerLabel.Click += OnContainerLabelClick;
            AddChildControl(_containerLabel);

            _minevioInstanceLabel = new LightLabel(null, RenderUtils.Segoe8, RenderUtils.BlackColor, false);
            _minevioInstanceLabel.ShowTooltipOnTrimmedText = true;
            AddChildControl(_minevioInstanceLabel);

            _visibilityLabel = new LightLabelLinkLabel(RenderUtils.Segoe8, Color.Gray, RenderUtils.Segoe8, RenderUtils.LightBlueColor);
            _visibilityLabel.HoverFont = RenderUtils.Segoe8Underline;
            _visibilityLabel.Format = TextFormatFlags.WordBreak;
            _visibilityLabel.Click += OnVisibilityLabelClick;
            AddChildControl(_visibilityLabel);

            _outcomeItemList = new OutcomeItemList();
            AddChildControl(_outcomeItemList);

            _externalUserImage = new LightImage(Common16Images.ExternalUser);
            AddChildControl(_externalUserImage);

            // White bold text. It is readable only on the orange band PaintBackground fills behind
            // it.
            _externalUserLabel = new LightLabel(GStrings.ExternalUsersWarning, RenderUtils.Segoe10Bold, Color.White, false);
            AddChildControl(_externalUserLabel);

            // The author label's Tag holds a tuple of the author and the on-behalf-of user.
            // OnAuthorLabelClick picks one of the two by link index.
            _authorLabel = new LightLabelLinkLabel(RenderUtils.Segoe8, RenderUtils.BlackColor, RenderUtils.Segoe8, RenderUtils.LinkBlueColor);
            _authorLabel.HoverFont = RenderUtils.Segoe8Underline;
            _authorLabel.Format = TextFormatFlags.WordBreak;
            _authorLabel.Click += OnAuthorLabelClick;
            AddChildControl(_authorLabel);

            _createdTimeLabel = new LightLabel(null, RenderUtils.Segoe8, RenderUtils.LightBlackColor, false);
            AddChildControl(_createdTimeLabel);

            // The arrow scrolls the parent back to the top. Layout also uses it as the right
            // anchor of the action row.
            _scrollToTopImage = new LightImage(JViewImages.ArrowUp, true);
            _scrollToTopImage.Click += OnScrollToTopClick;
            AddChildControl(_scrollToTopImage);

            // Each action is a label plus an image that share one click handler, so clicking
            // either one has the same effect.
            _shareLabel = new LightLabel(GStrings.O_JView_Share_Label, RenderUtils.Segoe8, RenderUtils.LightBlackColor, true);
            _shareLabel.HoverFont = RenderUtils.Segoe8Underline;
            _shareLabel.Click += OnShareClick;
            AddChildControl(_shareLabel);

            _shareImage = new LightImage(JViewImages.Share, true);
            _shareImage.Click += OnShareClick;
            AddChildControl(_shareImage);

            _sharedNavigationLabel = new LightLabel(GStrings.O_JView_ViewSharedItem, RenderUtils.Segoe8, RenderUtils.LightBlackColor, true);
            _sharedNavigationLabel.HoverFont = RenderUtils.Segoe8Underline;
            _sharedNavigationLabel.Click += OnNavigateShareClick;
            AddChildControl(_sharedNavigationLabel);

            _sharedNavigationImage = new LightImage(JViewImages.ShareNavigation, true);
            _sharedNavigationImage.Click += OnNavigateShareClick;
            AddChildControl(_sharedNavigationImage);

            _addToCalendarLabel = new LightLabel(OStrings.O_JView_AddToCalendar_Label, RenderUtils.Segoe8, RenderUtils.LightBlackColor, true);
            _addToCalendarLabel.HoverFont = RenderUtils.Segoe8Underline;
            _addToCalendarLabel.Click += OnAddToCalendarClick;
            AddChildControl(_addToCalendarLabel);

            _addToCalendarImage = new LightImage(JViewImages.AddToCalendar, true);
            _addToCalendarImage.Click += OnAddToCalendarClick;
            AddChildControl(_addToCalendarImage);

            _likeLabel = new LightLabel(GStrings.Like, RenderUtils.Segoe8, RenderUtils.LightBlackColor, true);
            _likeLabel.HoverFont = RenderUtils.Segoe8Underline;
            _likeLabel.Click += OnLikeClick;
            AddChildControl(_likeLabel);

            // The like count is clickable on its own and opens the list of users who liked the
            // item, separate from the like action itself.
            _likeCountLabel = new LightLabel(null, RenderUtils.Segoe8, RenderUtils.LightBlackColor, true);
            _likeCountLabel.HoverFont = RenderUtils.Segoe8Underline;
            _likeCountLabel.Click += OnLikeCountClick;
            AddChildControl(_likeCountLabel);

            _likeImage = new LightImage(JViewImages.Like, true);
            _likeImage.Click += OnLikeClick;
            AddChildControl(_likeImage);

            // Gear image for the more-actions menu. Its Tag holds the DisplayAction list that
            // SetMoreActionsDropdown builds.
            _moreActionsImage = new LightImage(Common16Images.Gear, true);
            _moreActionsImage.Click += OnMoreActionsClick;
            AddChildControl(_moreActionsImage);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Layout places the loading circle to the left of the view-as-email button. So while the
        /// circle is visible its left edge is the leftmost point of that cluster; otherwise the
        /// button's left edge is returned.
        /// </summary>
        public int ViewAsEmailLeft
        {
            get
            {
                return _loadingCircleImage.Visible ? _loadingCircleImage.Left : _viewAsMailButton.Left;
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Fills the header from one item. It first shows every control, then each section hides,
        /// restyles or fills its own controls. The imageCache serves the optional external object
        /// icon.
        /// </summary>
        public void SetJViewItem(IJViewJson jsonWrap, DiskImageCache imageCache)
        {
            _jViewItem = jsonWrap;
            // This must run first. It makes everything visible and clears the loading flag, and
            // every later step only hides what does not apply. Running it later would undo those
            // hides.
            SetControlsVisibility(true);

            // Icons
            _externalObjectImage.ClearImage(true);
            // Clears any external icon left from the previous item before this item decides
            // whether it has one.
            _externalObjectImage.Visible = false;
            // Task item: status 0 shows the green Checked glyph and a struck-out title, and any
            // other status shows Unchecked. The title hover underline is dropped because clicking
            // the title edits it instead of opening a link.
            var producteevJson = jsonWrap as ProducteevJViewJson;
            if (producteevJson != null)
            {
                _taskStatusIcon.Text = (producteevJson.Status == 0 ? ProducteevFontCharacters.Checked : ProducteevFontCharacters.Unchecked).ToString(CultureInfo.InvariantCulture);
                _taskStatusIcon.Color = (producteevJson.Status == 0 ? ProducteevUiUtils.GreenColor : ProducteevUiUtils.ForeColor);
                _producteevTaskPriority.Color = ProducteevPriority.GetPriorityColor(producteevJson.Priority);
                _titleLabel.Font = producteevJson.Status == 0 ? RenderUtils.Segoe13Strikeout : RenderUtils.Segoe13;
                _titleLabel.HoverFont = null;
                _iconImage.Visible = false;
            }
            else
            {
                // Restores the fonts, because a task item shown earlier may have left the title
                // struck out without a hover font.
                _titleLabel.Font = RenderUtils.Segoe13;
                _titleLabel.HoverFont = RenderUtils.Segoe13Underline;

                _iconImage.ImagePart = jsonWrap.Icon;
                // A cached icon is loaded at once and replaces the gallery icon. Otherwise a
                // download starts, the gallery icon stays until OnExternalObjectIconDownloaded
                // swaps it, and it stays for good if the download fails.
                if (!jsonWrap.ExternalObjectIconUrl.IsNullOrEmpty())
                {
                    string cachedImagePath = imageCache.GetImageFromCache(jsonWrap.ExternalObjectIconUrl);
                    if (!cachedImagePath.IsNullOrEmpty())
                    {
                        _externalObjectImage.Image = CommonUiUtils.LoadImageFromFile(cachedImagePath);
                        _externalObjectImage.Visible = true;
                        _iconImage.Visible = false;
                    }
                    else
                    {
                        imageCache.DownloadImageToCacheAsync(jsonWrap.ExternalObjectIconUrl, OnExternalObjectIconDownloaded);
                    }
                }

                // Status, priority and add-to-calendar apply only to task items, so they are
                // hidden for every other kind.
                _taskStatusIcon.Visible = false;
                _producteevTaskPriority.Visible = false;
                _addToCalendarLabel.Visible = false;
                _addToCalendarImage.Visible = false;
            }

            // Title
            _titleLabel.Text = jsonWrap.Title;
            // The I-beam cursor over a task title reflects that clicking it opens an inline
            // editor, while other kinds open the item.
            _titleLabel.Cursor = jsonWrap is ProducteevJViewJson ? Cursors.IBeam : Cursors.Hand;

            // Conteiner and minevio instance
            _minevioInstanceLabel.Text = jsonWrap.PlaceParent;
            string containerTitle = jsonWrap.PlaceName;
            string containerUrl = jsonWrap.PlaceUrl;
            int containerMinevioType = jsonWrap.PlaceMinevioType;
            // Containers with PlaceMinevioType 2020 are never shown as a container link.
            _containerLabel.Visible = !containerTitle.IsNullOrEmpty() && containerMinevioType != 2020;
            if (_containerLabel.Visible)
            {
                _containerLabel.SetText(GStrings.O_JView_ContainerTemplate_Label, containerTitle);
                // The URL travels on Tag so the static click handler can open it without reading
                // _jViewItem.
                _containerLabel.Tag = containerUrl;
                _minevioInstanceLabel.Text = "|  " + _minevioInstanceLabel.Text;
            }

            // Visibility label
            SetVisibilityLabel(jsonWrap.Json);

            // Outcome list
            SetOutcomeData(jsonWrap.Json);

            // External user
            _externalUserImage.Visible = _externalUserLabel.Visible = jsonWrap.Json.TryGetBoolean("external");

            // Author
            IContactJson author = jsonWrap.Author;
            string authorName = author.DisplayName;
            // When originId resolves to a user object, the item was posted on behalf of that user.
            // The label turns dark red and links both names; otherwise the tuple repeats the
            // author, so either link selects the same contact.
            JsonObject behalfOfUser = JViewUtils.TryGetUserById(jsonWrap.Json, jsonWrap.Json.TryGetString("originId"));
            if (behalfOfUser != null && behalfOfUser.IsDictionary)
            {
                // This is a behalf of post
                string behalfOfName = behalfOfUser.TryGetString("displayName") ?? behalfOfUser.TryGetString("userName", true);
                _authorLabel.LabelColor = JViewUtils.DarRedColor;
                _authorLabel.SetText(GStrings.O_JView_OnBehalfOf_Label, authorName.CleanString(), behalfOfName.CleanString());
                _authorLabel.Tag = new Tuple<IContactJson, IContactJson>(author, new MinevioContactJson(behalfOfUser));
            }
            else
            {
                _authorLabel.LabelColor = RenderUtils.BlackColor;
                _authorLabel.SetText(GStrings.O_JView_CreatedBy_Label, authorName.CleanString());
                _authorLabel.Tag = new Tuple<IContactJson, IContactJson>(author, author);
            }

            // Created date
            DateTime creationDate = jsonWrap.CreationDate;
            // A short friendly date is shown, while the tooltip carries the full date and time
            // (the "F" standard format).
            _createdTimeLabel.Text = creationDate.ToNiceDateString(true);
            _createdTimeLabel.TooltipText = creationDate.ToString("F");

            // Share label
            _shareLabel.Visible = _shareImage.Visible = !jsonWrap.ShareDisabled;

            // View shared item
            _sharedNavigationLabel.Visible = _sharedNavigationImage.Visible = true;
            if (jsonWrap.Json.Dictionary.ContainsKey("sharedReferenceUrl"))
            {
                _sharedNavigationLabel.Text = GStrings.O_JView_ViewSharedItem;
                _sharedNavigationLabel.PerformLayout();
            }
            else if (jsonWrap.Json.Dictionary.ContainsKey("shareItemId"))
            {
                _sharedNavigationLabel.Text = GStrings.O_JView_BackToShareItem;
                _sharedNavigationLabel.PerformLayout();
            }
            else
            {
                _sharedNavigationLabel.Visible = _sharedNavigationImage.Visible = false;
            }

            // Like label
            _likeLabel.Visible = _likeImage.Visible = _likeCountLabel.Visible = !jsonWrap.LikeDisabled;
            if (_likeLabel.Visible)
            {
                JViewUtils.UpdateLikeButtons(jsonWrap.Json, _likeLabel, _likeCountLabel);
                _likeLabel.Enabled = _likeImage.Enabled = !jsonWrap.Json.TryGetBoolean("likeNotAllowed");
            }

            // The option list is rebuilt on every call so the gear menu always matches the item
            // just set.
            SetMoreActionsDropdown(jsonWrap);
        }

        /// <summary>
        /// Hides all item controls and shows the loading circle. Layout then shrinks the header to
        /// just below the view-as-email button.
        /// </summary>
        public void ClearJViewItem()
        {
            _jViewItem = null;
            SetControlsVisibility(false);
        }

        /// <summary>
        /// Shows the items in the header, some actions might be discarded 
        /// if it is not available.
        /// </summary>
        /// <param name="showLoading">Show the loading circle if it is busy</param>
        /// <param name="showViewAsEmail">Show view as email option</param>
        public void ShowHeaderItems(bool showLoading, bool showViewAsEmail)
        {
            // Stored because Layout recomputes the circle's visibility from this flag and the
            // handler's busy flags. The direct Visible assignment only holds until the next layout
            // pass.
            _showLoadingCircle = showLoading;
            _loadingCircleImage.Visible = showLoading;
            _viewAsMailButton.Visible = showViewAsEmail;
            _loadingCircleImage.InvalidateUi(false);
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Feeds the outcome list its data and three callbacks. Removal and successor changes end
        /// in the callbacks that reload the view or show an error. The generic update ignores its
        /// result. The successor lambda captures this call's itemJson.
        /// </summary>
        private void SetOutcomeData(JsonObject itemJson)
        {
            // Get outcomes from json
            List<Outcome> outcomes = itemJson.GetOutcomesFromJson();
            // Update data on outcome list
            _outcomeItemList.UpdateData(outcomes,
                // Remove outcome
                                        (outcome) => _jViewActions.RemoveOutcome(outcome.OutcomeId, OnRemoveOutcomeCallback),
                // Set outcome successor
                                        (outcome, type) => _jViewActions.SetOutcomeSuccessor(outcome.OutcomeId, itemJson, false, type, OnSetOutcomeCallback),
                // Set other parameters
                                        (outcome) => _jViewActions.UpdateOutCome(outcome, (succed) => { }),
                                        () => _jViewActions.GetServiceProvider());
        }

        /// <summary>
        /// Sets the visibility label, using the current json
        /// </summary>
        /// <param name="jViewItem">Current json</param>
        private void SetVisibilityLabel(JsonObject jViewItem)
        {
            // Hidden by default on each call, so an item without visibility data does not keep the
            // previous item's text.
            _visibilityLabel.Visible = false;
            string visibilityPolicy = jViewItem.TryGetString("visibilityPolicy");
            JsonObject[] conversationBetween = jViewItem.GetConversationBetweenArray();
            // Treated as private when there are at least two participants, or one participant
            // under the "restricted" policy.
            bool isPrivateUpdate = conversationBetween != null &&
                                   (conversationBetween.Length > 1 || (visibilityPolicy == "restricted" && conversationBetween.Any()));

            //Validate if the conversation between only has the provider user
            if (isPrivateUpdate && conversationBetween.Length == 1)
            {
                string providerUserId = jViewItem.TryGetString("providerUserName");
                JsonObject otherUser = JViewUtils.TryGetUserById(jViewItem, conversationBetween[0].String);
                if (otherUser == null || string.Equals(otherUser.TryGetString("userName"), providerUserId, StringComparison.OrdinalIgnoreCase))
                {
                    isPrivateUpdate = false;
                }
            }

            if (isPrivateUpdate)
            {
                _visibilityLabel.Visible = true;
                // One slot per participant, capped at five. For example, 3 participants give 3
                // slots and 8 participants give 5.
                var displayConverdersation = new string[conversationBetween.Length > ConversationUsersLimit
                                                            ? ConversationUsersLimit
                                                            : conversationBetween.Length];
                displayConverdersation[0] = JViewUtils.GetUserDisplayNameById(jViewItem, conversationBetween[0].String);
                // With more than five participants the loop stops at slot 3 so slot 4 is left for
                // the "others" text. Otherwise it fills every slot. For example, 3 participants
                // fill slots 1 and 2 here, after slot 0 above.
                for (int i = 1; i < Math.Min(displayConverdersation.Length, conversationBetween.Length > ConversationUsersLimit ? ConversationUsersLimit - 1 : ConversationUsersLimit); i++)
                {
                    displayConverdersation[i] = JViewUtils.GetUserDisplayNameById(jViewItem, conversationBetween[i].String);
                }
                if (conversationBetween.Length > ConversationUsersLimit)
                {
                    // The others count is the number of participants not named. For example, with
                    // 8 participants slots 0 to 3 name four users and slot 4 reports 8 - 5 + 1 = 4
                    // others.
                    displayConverdersation[ConversationUsersLimit - 1] = string.Format(GStrings.Item_Visibility_Others, conversationBetween.Length - ConversationUsersLimit + 1);
                }
                // A typeId of 102 selects the Item_Visibility template family; every other value
                // uses the O_JView_Conversation family.
                bool isPrivateMsg = jViewItem.TryGetInteger("typeId") == 102;
                string template;
                // The template is chosen by the real participant count, not the number of slots.
                // Counts 1 to 5 each have their own template and 6 or more share the default one.
                switch (conversationBetween.Length)
                {
                    case 1:
                        template = isPrivateMsg ? GStrings.Item_Visibility_Single : GStrings.O_JView_ConversationSingle;
                        break;
                    case 2:
                        template = isPrivateMsg ? GStrings.Item_Visibility_Between1 : GStrings.O_JView_ConversationBetween1;
                        break;
                    case 3:
                        template = isPrivateMsg ? GStrings.Item_Visibility_Between2 : GStrings.O_JView_ConversationBetween2;
                        break;
                    case 4:
                        template = isPrivateMsg ? GStrings.Item_Visibility_Between3 : GStrings.O_JView_ConversationBetween3;
                        break;
                    case 5:
                        template = isPrivateMsg ? GStrings.Item_Visibility_Between4 : GStrings.O_JView_ConversationBetween4;
                        break;

                    default:
                        template = isPrivateMsg ? GStrings.Item_Visibility_Between5 : GStrings.O_JView_ConversationBetween5;
                        break;
                }
                // Each name slot becomes one link, so a link index equals a slot index.
                // OnVisibilityLabelClick relies on that mapping.
                _visibilityLabel.SetText(template, displayConverdersation);
            }
            else if (visibilityPolicy != null)
            {
                _visibilityLabel.Visible = true;
                _visibilityLabel.SetText(visibilityPolicy.Equals("open") ? GStrings.Item_Visibility_Anyone : GStrings.Item_Visibility_JustYou);
            }
        }

        /// <summary>
        /// Sets the More actions dropdown with options based on the json
        /// </summary>
        /// <param name="jViewItem">Current json</param>
        private void SetMoreActionsDropdown(IJViewJson jViewItem)
        {
            var options = new List<DisplayAction>();
            var outcomes = jViewItem.Json.TryGetArray("possibleOutcomeTypes", true);
            var existingOutcomes = jViewItem.Json.TryGetArray("outcomes", true);
            // Outcome actions are offered when the item has possible outcome types or already has
            // outcomes.
            bool setOutcome = outcomes.Any() || existingOutcomes.Any();
            if (setOutcome)
            {
                // Choosing an outcome type sets it on this item's JSON with a null second
                // argument. OnSetOutcomeCallback then reloads the view or reports an error.
                Action<OutcomeTypes> onSelectOutcomeType = (outcomeType) => _jViewActions.SetOutcome(jViewItem.Json, null, outcomeType, OnSetOutcomeCallback);
                var outcomeActions = CommonJViewUtils.PrepareOutcomeActionsList(outcomes, existingOutcomes, onSelectOutcomeType);
                options.AddRange(outcomeActions);
            }

            // Download is offered only when the item JSON has a non-empty "fileUrl".
            if (!jViewItem.Json.TryGetString("fileUrl").IsNullOrEmpty())
            {
                // The casts to MinevioJViewJson run only when the action is invoked, against whatever
                // item is current at that time.
                options.Add(new DisplayAction(GStrings.O_JView_ActionDownloadFile, () => _jViewActions.DownloadBinaryFile((MinevioJViewJson) _jViewItem)));
            }

            if (!jViewItem.StopActiviyDisabled)
            {
                // The stop-notifications result is reported in a popup. Success shows an Info
                // message with 8000 as the duration argument, and failure an Error message with
                // 15000.
                options.Add(new DisplayAction(GStrings.O_JView_ActionStopFutureNotifications, () =>
                                                                                                  _jViewActions.StopFutureActivity((MinevioJViewJson) _jViewItem, (successful) =>
                                                                                                                                        {
                                                                                                                                            string msg = successful
                                                                                                                                                             ? GStrings.O_JView_ActionStopFutureNotifications_Success
                                                                                                                                                             : GStrings.O_JView_ActionStopFutureNotifications_Error;
                                                                                                                                            JViewUtils.ShowMessagePopup(GetParentControl(), msg, successful ? 8000 : 15000, successful ? MessageLevel.Info : MessageLevel.Error);
                                                                                                                                        })));
            }

            // Open online is offered only for task items and runs through InvokeFormAsync.
            if (jViewItem is ProducteevJViewJson)
            {
                options.Add(new DisplayAction(OStrings.O_JView_ActionOpenOnline, () => SolvaTraContext.Context.InvokeFormAsync(() => _jViewActions.OpenItemLink(_jViewItem))));
            }
            
            // Refresh is always present, so the menu is never empty.
            options.Add(new DisplayAction(GStrings.O_JView_ActionRefreshJView, () => SolvaTraContext.Context.InvokeFormAsync(_jViewActions.ReloadData)));

            _moreActionsImage.Tag = options;
        }

        /// <summary>
        /// Download callback for the external object icon. Only a download that neither failed nor
        /// was cancelled swaps the icon and triggers a new layout; otherwise the gallery icon
        /// stays.
        /// </summary>
        private void OnExternalObjectIconDownloaded(string path, Exception exception, bool canceled)
        {
            if (exception == null && !canceled)
            {
                _externalObjectImage.Visible = true;
                _externalObjectImage.Image = CommonUiUtils.LoadImageFromFile(path);
                _iconImage.Visible = false;
                InvalidateLayout();
            }
        }

        private void OnViewAsMailClick(LightComponent control, LightMouseEventArgs e)
        {
            _jViewActions.ViewAsEmail();
        }

        /// <summary>
        /// The parent is cast to ScrollableVerticalControl, so this header must sit inside one.
        /// Setting ScrollValue to 0 returns to the top, and the header is then repainted.
        /// </summary>
        private void OnScrollToTopClick(LightComponent control, LightMouseEventArgs e)
        {
            ((ScrollableVerticalControl)GetParentControl()).ScrollValue = 0;
            InvalidateUi(true);
        }

        /// <summary>
        /// The current item is cast to MinevioJViewJson, so this action expects that kind of item.
        /// </summary>
        private void OnShareClick(LightComponent control, LightMouseEventArgs e)
        {
            _jViewActions.ShareItem((MinevioJViewJson)_jViewItem);
        }

        /// <summary>
        /// Delegated to the task handler without passing the item.
        /// </summary>
        private void OnAddToCalendarClick(LightComponent control, LightMouseEventArgs e)
        {
            _jViewActions.ProducteevHandler.AddToCalendar();
        }

        private void OnNavigateShareClick(LightComponent control, LightMouseEventArgs e)
        {
            _jViewActions.NavigateShareItem((MinevioJViewJson)_jViewItem);
        }

        private void OnLikeClick(LightComponent control, LightMouseEventArgs e)
        {
            // The header and its like controls are passed so the helper can update them after the
            // asynchronous like call.
            JViewUtils.ExecuteLikeCallAsync(this, _jViewItem.Json, _jViewActions, _likeImage, _likeLabel, _likeCountLabel);
        }

        private void OnLikeCountClick(LightComponent control, LightMouseEventArgs e)
        {
            // Opens the liked-by dropdown 3 pixels below the like count label, in parent
            // coordinates that include scrolling.
            JViewUtils.ShowUsersLikedDropdown(_jViewItem.Json, _jViewActions, GetParentControl(), _likeCountLabel.LeftDeep, _likeCountLabel.TopDeepScroll + _likeCountLabel.Height + 3);
        }

        /// <summary>
        /// Shows the options stored on the gear's Tag 3 pixels below it. A chosen option runs
        /// through InvokeFormAsync rather than inside the popup's click.
        /// </summary>
        private void OnMoreActionsClick(LightComponent control, LightMouseEventArgs e)
        {
            var optionsDropdown = new PopupListDropDown<DisplayAction>((index, action) => SolvaTraContext.Context.InvokeFormAsync(() => action.Action()));
            optionsDropdown.SetOptions((List<DisplayAction>)control.Tag);
            optionsDropdown.ShowPopup(GetParentControl(), _moreActionsImage.LeftDeep, _moreActionsImage.BottomDeepScroll + 3);
        }

        /// <summary>
        /// Toggles a task's status optimistically: the new look is shown at once and reverted if
        /// UpdateTaskStatus reports failure. Clicks are ignored while handler updates are paused.
        /// Layout disables the icon while a status update runs.
        /// </summary>
        private void OnTaskStatusClick(LightComponent control, LightMouseEventArgs e)
        {
            var producteevJson = _jViewItem as ProducteevJViewJson;
            if (producteevJson != null)
            {
                if (_jViewActions.ProducteevHandler.UpdatesPaused)
                {
                    return;
                }
                // The status flips between 0 and 1: 0 becomes 1, 1 becomes 0, and any other value
                // s becomes (s + 1) % 2, so 2 becomes 1.
                int newStatus = (producteevJson.Status + 1) % 2;
                _taskStatusIcon.Text = (newStatus == 0 ? ProducteevFontCharacters.Checked : ProducteevFontCharacters.Unchecked).ToString(CultureInfo.InvariantCulture);
                _taskStatusIcon.Color = (newStatus == 0 ? ProducteevUiUtils.GreenColor : ProducteevUiUtils.ForeColor);
                _titleLabel.Font = newStatus == 0 ? RenderUtils.Segoe13Strikeout : RenderUtils.Segoe13;

                _jViewActions.ProducteevHandler.UpdateTaskStatus(newStatus, succeed =>
                                                                                {
                                                                                    if (!succeed)
                                                                                    {
                                                                                        // On failure the look is rebuilt from
                                                                                        // producteevJson.Status, the item object captured at
                                                                                        // click time.
                                                                                        _taskStatusIcon.Text = (producteevJson.Status == 0 ? ProducteevFontCharacters.Checked : ProducteevFontCharacters.Unchecked).ToString(CultureInfo.InvariantCulture);
                                                                                        _taskStatusIcon.Color = (producteevJson.Status == 0 ? ProducteevUiUtils.GreenColor : ProducteevUiUtils.ForeColor);
                                                                                        _titleLabel.Font = (producteevJson.Status == 0 ? RenderUtils.Segoe13Strikeout : RenderUtils.Segoe13);
                                                                                    }
                                                                                    InvalidateLayout(true, true);
                                                                                });
                // Lays out right away so the optimistic state appears before the callback arrives.
                // The callback lays out again for the final state.
                InvalidateLayout(true, true);
            }
        }

        /// <summary>
        /// Opens a priority picker for task items, but only when updates are not paused and the
        /// handler grants the Priority permission. The chosen colour shows at once and is reverted
        /// if the update fails.
        /// </summary>
        private void OnTaskPriorityClick(LightComponent control, LightMouseEventArgs e)
        {
            var producteevJson = _jViewItem as ProducteevJViewJson;
            if (producteevJson == null)
            {
                return;
            }
            if (_jViewActions.ProducteevHandler.UpdatesPaused)
            {
                return;
            }
            if (!_jViewActions.ProducteevHandler.ValidatePermissions(ProducteevTaskPermissions.Priority))
            {
                return;
            }
            var parentControl = GetParentControl();
            var optionsDropdown = new AutoCompleteItemsDropDown(priority =>
                                                                    {
                                                                        // The previous priority is captured when a choice is
                                                                        // made, so a failed update restores the colour from
                                                                        // that value.
                                                                        int previousPriority = producteevJson.Priority;
                                                                        var selectedPriority = (ProducteevPriority)priority;
                                                                        _producteevTaskPriority.Color = selectedPriority.IconColor;
                                                                        _jViewActions.ProducteevHandler.UpdateTaskPriority(selectedPriority.Priority, succeed =>
                                                                                                                                                           {
                                                                                                                                                               if (!succeed)
                                                                                                                                                               {
                                                                                                                                                                   _producteevTaskPriority.Color = ProducteevPriority.GetPriorityColor(previousPriority);
                                                                                                                                                               }
                                                                                                                                                               InvalidateLayout(true, true);
                                                                                                                                                           });
                                                                        InvalidateLayout(true, true);
                                                                    }) { IsAllowClicksOnParent = false, Width = HiDpiUtils.ScaleValue(160) };
            var priorites = new object[6];
            // Six priorities are listed from highest to lowest: i = 5 goes to slot 0 and i = 0 to
            // slot 5.
            for (int i = 5; i >= 0; i--)
            {
                priorites[5 - i] = new ProducteevPriority(i, ProducteevUiUtils.GetPriorityName(i));
            }
            optionsDropdown.SetItems(priorites);
            optionsDropdown.ShowPopup(parentControl, control.LeftDeepScroll, control.BottomDeepScroll);
        }

        /// <summary>
        /// For MinevioJViewJson items a title click opens the item link. For task items it opens an
        /// inline editor, subject to the pause and Title permission checks. For any other kind it
        /// does nothing.
        /// </summary>
        private void OnTitleLabelClick(LightComponent control, LightMouseEventArgs e)
        {
            if (_jViewItem is MinevioJViewJson)
            {
                _jViewActions.OpenItemLink(_jViewItem);
                return;
            }

            if (!(_jViewItem is ProducteevJViewJson))
            {
                return;
            }
            if (_jViewActions.ProducteevHandler.UpdatesPaused)
            {
                return;
            }
            if (!_jViewActions.ProducteevHandler.ValidatePermissions(ProducteevTaskPermissions.Title))
            {
                return;
            }
            Control parentControl = GetParentControl();
            var textBox = new TextBoxPopup(parentControl.Handle,
                                           _titleLabel.Text,
                                           false,
                                           text =>
                                               {
                                                   string previousText = _jViewItem.Title;
                                                   // Updates only when the text differs from the stored
                                                   // title both as typed and trimmed. For example, with
                                                   // the title "Plan", typing " Plan " matches after
                                                   // trimming and sends nothing. The trimmed text is
                                                   // shown at once and the old title is restored on
                                                   // failure.
                                                   if (previousText != text && previousText != text.Trim())
                                                   {
                                                       _titleLabel.Text = text.Trim();
                                                       _jViewActions.ProducteevHandler.UpdateTaskTitle(text.Trim(), 
                                                                                                       succeed =>
                                                                                                             {
                                                                                                                 if (!succeed)
                                                                                                                 {
                                                                                                                     _titleLabel.Text = previousText;
                                                                                                                 }
                                                                                                                 InvalidateLayout(true, true);
                                                                                                             });
                                                       InvalidateLayout(true, true);
                                                   }
                                               });
            // The editor matches the title's width and font and is at least the title's height
            // plus 6 scaled pixels.
            textBox.CloseOnFinish = true;
            textBox.Font = RenderUtils.Segoe13;
            textBox.Width = _titleLabel.MaxWidth;
            if (_titleLabel.Height > textBox.Height)
            {
                textBox.Height = _titleLabel.Height + HiDpiUtils.ScaleValue(6);
            }
            // Centres the editor vertically on the title. For example, a 40-pixel editor over a
            // 30-pixel title starts 5 pixels above it.
            textBox.ShowPopup(parentControl, control.LeftDeepScroll, control.TopDeepScroll - (textBox.Height - control.Height) / 2);
        }


        /// <summary>
        /// Opens the container URL stored on Tag by SetJViewItem.
        /// </summary>
        private static void OnContainerLabelClick(LightLabelLinkLabel control, int linkIndex, LightMouseEventArgs e)
        {
            CommonUtils.OpenUrlSafe(control.Tag as string);
        }

        /// <summary>
        /// Re-reads the participants from the current item. Link indices 0 to 3, or any index when
        /// there are exactly five participants, select that participant directly.
        /// </summary>
        private void OnVisibilityLabelClick(LightLabelLinkLabel control, int linkIndex, LightMouseEventArgs e)
        {
            JsonObject[] conversationBetween = _jViewItem.Json.GetConversationBetweenArray();
            if (linkIndex < ConversationUsersLimit - 1 || conversationBetween.Length == ConversationUsersLimit)
            {
                JsonObject user = JViewUtils.TryGetUserById(_jViewItem.Json, conversationBetween[linkIndex].String);
                _jViewActions.SelectContact(new MinevioContactJson(user));
                return;
            }

            // The remaining link is "others", so it lists the participants from index 4 onward.
            // For example, 8 participants give 8 - 5 + 1 = 4 contacts, entries 4 to 7.
            var contacts = new DisplayContact[conversationBetween.Length - ConversationUsersLimit + 1];
            for (int i = 0; i < contacts.Length; i++)
            {
                JsonObject user = JViewUtils.TryGetUserById(_jViewItem.Json, conversationBetween[i + ConversationUsersLimit - 1].String);
                contacts[i] = new DisplayContact(new MinevioContactJson(user));
            }
            var optionsDropdown = new PopupListLargeDropDown<DisplayContact>(OnContactSelected);
            optionsDropdown.SetOptions(contacts);
            // The dropdown opens at the click position, 3 pixels lower.
            optionsDropdown.ShowPopup(GetParentControl(), e.Location.X, e.Location.Y + 3);
        }

        private void OnContactSelected(int index, DisplayContact contact)
        {
            _jViewActions.SelectContact(contact.Contact);
        }

        /// <summary>
        /// Link 0 is the author and any other link is the second tuple entry. That entry is the
        /// on-behalf-of user, or the author again for ordinary posts.
        /// </summary>
        private void OnAuthorLabelClick(LightLabelLinkLabel control, int linkIndex, LightMouseEventArgs e)
        {
            var contacts = (Tuple<IContactJson, IContactJson>)control.Tag;
            _jViewActions.SelectContact(linkIndex == 0 ? contacts.Item1 : contacts.Item2);
        }

        /// <summary>
        /// A successful outcome change reloads the view to show it. A failure leaves the view as is
        /// and shows an error popup.
        /// </summary>
        private void OnSetOutcomeCallback(bool successful)
        {
            if (successful)
            {
                _jViewActions.ReloadData();
                return;
            }
            JViewUtils.ShowMessagePopup(GetParentControl(), GStrings.JView_ActionSetOutcome_Error, 15000, MessageLevel.Error);
        }

        /// <summary>
        /// Same pattern as the set-outcome callback, with the removal error text.
        /// </summary>
        private void OnRemoveOutcomeCallback(bool successful)
        {
            if (successful)
            {
                _jViewActions.ReloadData();
                return;
            }
            JViewUtils.ShowMessagePopup(GetParentControl(), GStrings.JView_ActionRemoveOutcome_Error, 15000, MessageLevel.Error);
        }

        #region UI methods

        /// <summary>
        /// Paints only when an item is shown, detected through the title's visibility. A white area
        /// is drawn above a tinted band that starts 8 scaled pixels above the author label, split
        /// by a border line and a white highlight line, all inside an outer border.
        /// </summary>
        protected override void PaintBackground(Graphics g, Rectangle clipRectangle)
        {
            if (_titleLabel.Visible)
            {
                int colorStart = _authorLabel.TopDeepScroll - HiDpiUtils.ScaleValue(8);
                g.FillRectangle(Brushes.White, 0, 0, Width - 1, BottomDeepScroll);
                g.FillRectangle(JViewUtils.JViewBackground, LeftDeep, colorStart, Width - 1, BottomDeepScroll - colorStart);
                g.DrawLine(RenderUtils.BorderPen, LeftDeep, colorStart, RightDeep - 1, colorStart);
                g.DrawLine(Pens.White, LeftDeep, colorStart + 1, RightDeep - 1, colorStart + 1);
                g.DrawRectangle(RenderUtils.BorderPen, LeftDeep, TopDeepScroll, Width - 1, Height - 1);
                if (_shareLabel.Visible)
                {
                    // Separators sit 3 pixels right of the share and shared-navigation labels and
                    // span the scroll-to-top image's height.
                    g.DrawLine(RenderUtils.BorderPen, _shareLabel.RightDeep + 3, _scrollToTopImage.TopDeepScroll, _shareLabel.RightDeep + 3, _scrollToTopImage.BottomDeepScroll);
                }
                if (_sharedNavigationLabel.Visible)
                {
                    g.DrawLine(RenderUtils.BorderPen, _sharedNavigationLabel.RightDeep + 3, _scrollToTopImage.TopDeepScroll, _sharedNavigationLabel.RightDeep + 3, _scrollToTopImage.BottomDeepScroll);
                }
                // When the action row wraps, Layout puts the like count flush with the
                // scroll-to-top image's right edge. The condition fails then, so no separator is
                // drawn after the last item.
                if (_likeLabel.Visible && _likeCountLabel.Right < _scrollToTopImage.Right)
                {
                    g.DrawLine(RenderUtils.BorderPen, _likeCountLabel.RightDeep + 2, _scrollToTopImage.TopDeepScroll, _likeCountLabel.RightDeep + 2, _scrollToTopImage.BottomDeepScroll);
                }
                // The gear gets the same treatment: when it ends up flush right on a wrapped row,
                // no separator follows it.
                if (_moreActionsImage.Visible && _moreActionsImage.Right < _scrollToTopImage.Right)
                {
                    g.DrawLine(RenderUtils.BorderPen, _moreActionsImage.RightDeep + 4, _moreActionsImage.TopDeepScroll, _moreActionsImage.RightDeep + 4, _moreActionsImage.BottomDeepScroll);
                }
                if (_externalUserImage.Visible)
                {
                    // The orange external-user band starts 5 scaled pixels above the warning icon
                    // and fills to the bottom.
                    int userBannerStart = _externalUserImage.TopDeepScroll - HiDpiUtils.ScaleValue(5);
                    g.DrawLine(RenderUtils.BorderPen, LeftDeep + 1, userBannerStart, Width - 1, userBannerStart);
                    g.FillRectangle(RenderUtils.OrangeBrush, LeftDeep + 1, userBannerStart + 1, Width - 2, BottomDeepScroll - userBannerStart - 1);
                }
            }
        }

        /// <summary>
        /// Places the top-right cluster first, then, when an item is shown, stacks rows downward
        /// using a running top value, and finally sets Height from the last row. Every position
        /// depends on Width and on the current visibility and size of each child.
        /// </summary>
        protected override void Layout()
        {
            // The view-as-email button may use at most a third of the width to the right of the
            // icon. It sits 8 pixels from the top and right edges.
            _viewAsMailButton.MaxWidth = (Width - _iconImage.Right) / 3;
            _viewAsMailButton.PerformLayout();
            _viewAsMailButton.Location = new Point(Width - _viewAsMailButton.Width - 8, 8);
            // The loading circle sits 10 pixels left of the button, or of the right edge when the
            // button is hidden, and 5 pixels lower than the button.
            _loadingCircleImage.Location = new Point((_viewAsMailButton.Visible ? _viewAsMailButton.Left : Width) - _loadingCircleImage.Width - 10, _viewAsMailButton.Top + 5);

            // The circle also shows while any task status, title or priority update runs or
            // updates are paused, not only when requested.
            _loadingCircleImage.Visible = _showLoadingCircle
                                          || _jViewActions.ProducteevHandler.IsUpdatingStatus
                                          || _jViewActions.ProducteevHandler.IsUpdatingTitle
                                          || _jViewActions.ProducteevHandler.IsUpdatingPriority
                                          || _jViewActions.ProducteevHandler.UpdatesPaused;

            if (_titleLabel.Visible)
            {
                _iconImage.Location = HiDpiUtils.ScaleValue(new Point(10, 8));
                _externalObjectImage.Location = _iconImage.Location;

                _taskStatusIcon.Location = HiDpiUtils.ScaleValue(new Point(7, 8));
                _taskStatusIcon.Enabled = !_jViewActions.ProducteevHandler.IsUpdatingStatus;

                // The priority star is centred against the status icon's height, measured from the
                // icon's top.
                _producteevTaskPriority.Location = new Point(_iconImage.Right + 3, _iconImage.Top + (_taskStatusIcon.Height - _producteevTaskPriority.Height) / 2);
                _producteevTaskPriority.Enabled = !_jViewActions.ProducteevHandler.IsUpdatingPriority;

                // The title starts right of the star for task items, or 3 pixels right of the icon
                // otherwise. It stops 5 pixels short of the loading circle's position even when
                // the circle is hidden.
                _titleLabel.Location = new Point(_producteevTaskPriority.Visible ? _producteevTaskPriority.Right : _iconImage.Right + 3, _iconImage.Top);
                _titleLabel.MaxHeight = HiDpiUtils.ScaleValue(200);
                _titleLabel.MaxWidth = _loadingCircleImage.Left - _titleLabel.Left - 5;
                _titleLabel.Enabled = !_jViewActions.ProducteevHandler.IsUpdatingTitle;
                _titleLabel.PerformLayout();

                // The container line sits 4 pixels below the title and leaves 70 scaled pixels
                // before the button.
                _containerLabel.Location = new Point(_producteevTaskPriority.Left + 1, _titleLabel.Bottom + 4);
                _containerLabel.MaxWidth = _viewAsMailButton.Left - _containerLabel.Left - HiDpiUtils.ScaleValue(70);
                _containerLabel.PerformLayout();

                // The instance label continues the container line when the container link is
                // shown, and otherwise starts that line itself.
                _minevioInstanceLabel.Location = new Point(_containerLabel.Visible ? _containerLabel.Right - 1 : _producteevTaskPriority.Left + 1, _containerLabel.Top);
                _minevioInstanceLabel.MaxWidth = _viewAsMailButton.Left - _minevioInstanceLabel.Left;
                _minevioInstanceLabel.PerformLayout();
                if (_containerLabel.Visible)
                {
                    // Collapse header
                    if (_minevioInstanceLabel.Right > Width || (_minevioInstanceLabel.Top < _viewAsMailButton.Bottom && _minevioInstanceLabel.Right > _viewAsMailButton.Left))
                    {
                        _minevioInstanceLabel.Location = new Point(_producteevTaskPriority.Left, _containerLabel.Bottom + 2);
                        _minevioInstanceLabel.MaxWidth = _viewAsMailButton.Left - _minevioInstanceLabel.Left;
                        _minevioInstanceLabel.PerformLayout();
                    }
                }

                // When the instance label is hidden, the next row starts 4 pixels below the title.
                int top = _minevioInstanceLabel.Visible ? _minevioInstanceLabel.Bottom : _titleLabel.Bottom + 4;
                if (_visibilityLabel.Visible)
                {
                    _visibilityLabel.Location = new Point(_iconImage.Left - 2, top + HiDpiUtils.ScaleValue(10));
                    // While the visibility label still starts level with the button, its width
                    // stops at the button's left edge; below that it may use the full width.
                    _visibilityLabel.MaxWidth = (_visibilityLabel.Top < _viewAsMailButton.Bottom ? _viewAsMailButton.Left : Width) - _externalUserLabel.Left - 5;
                    _visibilityLabel.PerformLayout();
                    top = _visibilityLabel.Bottom;
                }

                if (_outcomeItemList.Visible)
                {
                    _outcomeItemList.Left = _iconImage.Left;
                    _outcomeItemList.Top = top + HiDpiUtils.ScaleValue(10);
                    _outcomeItemList.MaxWidth = Width - HiDpiUtils.ScaleValue(10) * 2;
                    _outcomeItemList.PerformLayout();
                    // An empty outcome list takes no space, so top advances only when the list has
                    // height.
                    if (_outcomeItemList.Height > 0)
                    {
                        top = _outcomeItemList.Bottom;
                    }
                }

                // The author line starts 15 scaled pixels below the previous row.
                _authorLabel.Location = new Point(_iconImage.Left - 2, top + HiDpiUtils.ScaleValue(15));
                _authorLabel.MaxWidth = Width - _authorLabel.Left;
                _authorLabel.PerformLayout();
                _createdTimeLabel.Location = new Point(_authorLabel.Right - 1, _authorLabel.Top);
                _createdTimeLabel.MaxWidth = Width;
                _createdTimeLabel.PerformLayout();
                // The date follows the author on the same line. It drops to the next line when it
                // overflows the width or when the author text wrapped, meaning it is more than 2
                // pixels taller.
                if (_createdTimeLabel.Right > Width || _authorLabel.Height > _createdTimeLabel.Height + 2)
                {
                    _createdTimeLabel.Location = new Point(_authorLabel.Left, _authorLabel.Bottom + 2);
                    _createdTimeLabel.MaxWidth = Width - _createdTimeLabel.Left;
                    _createdTimeLabel.PerformLayout();
                }

                // The action row aligns with the date line. Its right end is the scroll-to-top
                // image, flush with the button's right edge.
                top = _createdTimeLabel.Top + 1;
                _scrollToTopImage.Location = new Point(_viewAsMailButton.Right - _scrollToTopImage.Width, top - 1);

                // Items are placed right to left, each 10 pixels left of the previous one, and
                // lastLeft tracks the leftmost edge. For example, with scroll-to-top at x 300, a
                // 40-wide share label and a 16-wide image, the label goes to 250, the image to
                // 234, and lastLeft becomes 234.
                int lastLeft = _scrollToTopImage.Left;
                if (_addToCalendarLabel.Visible)
                {
                    _addToCalendarLabel.Location = new Point(lastLeft - _addToCalendarLabel.Width - 10, top);
                    _addToCalendarImage.Location = new Point(_addToCalendarLabel.Left - _addToCalendarImage.Width, top);
                    lastLeft = _addToCalendarImage.Left;
                }

                if (_shareLabel.Visible)
                {
                    _shareLabel.Location = new Point(lastLeft - _shareLabel.Width - 10, top);
                    _shareImage.Location = new Point(_shareLabel.Left - _shareImage.Width, top);
                    lastLeft = _shareImage.Left;
                }
                if (_sharedNavigationLabel.Visible)
                {
                    _sharedNavigationLabel.Location = new Point(lastLeft - _sharedNavigationLabel.Width - 10, top);
                    _sharedNavigationImage.Location = new Point(_sharedNavigationLabel.Left - _sharedNavigationImage.Width, top);
                    lastLeft = _sharedNavigationImage.Left;
                }

                if (_likeLabel.Visible)
                {
                    // Both like labels are re-measured first because their widths depend on the
                    // current text and count.
                    _likeCountLabel.PerformLayout();
                    _likeCountLabel.Location = new Point(lastLeft - _likeCountLabel.Width - 10, top);
                    _likeLabel.PerformLayout();
                    _likeLabel.Location = new Point(_likeCountLabel.Left - _likeLabel.Width + 1, top);
                    _likeImage.Location = new Point(_likeLabel.Left - _likeImage.Width, top - 1);
                    lastLeft = _likeImage.Left;
                }

                // The gear is the leftmost action, 15 pixels left of the last item.
                _moreActionsImage.Location = new Point(lastLeft - _moreActionsImage.Width - 15, top);

                // If the date would overlap the gear, the whole action row moves to its own line
                // under the date and keeps its x positions. Like or gear items that would then
                // start left of the icon move to one more row, right-aligned to the scroll-to-top
                // image.
                if (_createdTimeLabel.Right > _moreActionsImage.Left)
                {
                    // Collapse
                    top = _createdTimeLabel.Bottom + 3;
                    _scrollToTopImage.Top = top - 2;
                    _shareLabel.Top = top;
                    _shareImage.Top = top;
                    _sharedNavigationImage.Top = top;
                    _sharedNavigationLabel.Top = top;
                    _addToCalendarLabel.Top = top;
                    _addToCalendarImage.Top = top;
                    _likeLabel.Top = top;
                    _likeImage.Top = top - 1;
                    _likeCountLabel.Top = top;
                    _moreActionsImage.Top = top;
                    lastLeft = _scrollToTopImage.Right;
                    top = _scrollToTopImage.Bottom + 3;
                    if (_likeImage.Left < _iconImage.Left)
                    {
                        // The gap is 0 when lastLeft is still the scroll-to-top image's right
                        // edge, so the first item on the new row is flush right.
                        _likeCountLabel.Location = new Point(lastLeft - _likeCountLabel.Width - (lastLeft < _scrollToTopImage.Right ? 10 : 0), top);
                        _likeLabel.Location = new Point(_likeCountLabel.Left - _likeLabel.Width + 1, top);
                        _likeImage.Location = new Point(_likeLabel.Left - _likeImage.Width, top - 1);
                        lastLeft = _likeImage.Left;
                    }
                    if (_moreActionsImage.Left < _iconImage.Left)
                    {
                        _moreActionsImage.Location = new Point(lastLeft - _moreActionsImage.Width - (lastLeft < _scrollToTopImage.Right ? 15 : 0), top);
                    }
                }

                // The content bottom is whichever is lower: 5 scaled pixels below the gear, or 9
                // below the date.
                top = Math.Max(_moreActionsImage.Bottom + HiDpiUtils.ScaleValue(5), _createdTimeLabel.Bottom + HiDpiUtils.ScaleValue(9));
                if (_externalUserLabel.Visible)
                {
                    // The external-user row sits below everything else. Height then includes it
                    // plus a 6-scaled-pixel margin.
                    _externalUserImage.Location = new Point(_iconImage.Left, top + HiDpiUtils.ScaleValue(3));
                    _externalUserLabel.Location = new Point(_externalUserImage.Right + 2, _externalUserImage.Top + (_externalUserImage.Height - _externalUserLabel.Height) / 2 + 1);
                    _externalUserLabel.MaxWidth = Width - _externalUserLabel.Left - 5;
                    _externalUserLabel.PerformLayout();
                    Height = _externalUserLabel.Bottom + HiDpiUtils.ScaleValue(6);
                }
                else
                {
                    Height = top;
                }
            }
            else
            {
                // With no item shown, the header only needs to hold the button row.
                Height = _viewAsMailButton.Bottom + HiDpiUtils.ScaleValue(7);
            }
        }

        /// <summary>
        /// Shows or hides every item control together. The loading circle always takes the opposite
        /// state, so a cleared header shows it and a filled one starts without it.
        /// </summary>
        private void SetControlsVisibility(bool visible)
        {
            _showLoadingCircle = !visible;
            _loadingCircleImage.Visible = !visible;

            _iconImage.Visible = visible;
            _externalObjectImage.Visible = visible;
            _taskStatusIcon.Visible = visible;
            _producteevTaskPriority.Visible = visible;
            _titleLabel.Visible = visible;
            _containerLabel.Visible = visible;
            _minevioInstanceLabel.Visible = visible;
            _externalUserImage.Visible = visible;
            _externalUserLabel.Visible = visible;
            _visibilityLabel.Visible = visible;
            _outcomeItemList.Visible = visible;
            _authorLabel.Visible = visible;
            _createdTimeLabel.Visible = visible;
            _scrollToTopImage.Visible = visible;
            _shareLabel.Visible = visible;
            _shareImage.Visible = visible;
            _sharedNavigationLabel.Visible = visible;
            _sharedNavigationImage.Visible = visible;
            _addToCalendarLabel.Visible = visible;
            _addToCalendarImage.Visible = visible;
            _likeLabel.Visible = visible;
            _likeImage.Visible = visible;
            _likeCountLabel.Visible = visible;
            _moreActionsImage.Visible = visible;
        }

        /// <summary>
        /// Releases the item reference before the base disposal runs.
        /// </summary>
        protected override void Disposed()
        {
            _jViewItem = null;
            base.Disposed();
        }

        #endregion

        #endregion
    }
}
