/*
 * Renders one comment of a JView item as a custom-drawn container. SetJViewItem binds the comment
 * and its parent item's JSON: it fills the avatar, author, time, reply, like and actions controls,
 * the outcome list, the HTML body and optional attachments, and decides which of them are visible.
 * Layout then stacks the visible children from top to bottom, puts the action row at the right and
 * sets Height from the last one placed. PaintBackground draws the comment box and a coloured side
 * bar. Clicks go to IJViewActions, and outcome or answer-marking results either call ReloadData or
 * show an error popup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using CommonUI;
using CommonUI.JView;
using CommonUI.LightUi;
using CommonUI.Misc;
using CommonUI.Outcomes;
using CommonUI.Properties;
using SolvaTra.Common.Context;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using EltaRel.Components.JView.JsonWrap;
using SolvaTra.Common.Cache;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Strings;

namespace EltaRel.UI.JView
{
  /// <summary>
  /// SetJViewItem must run before Id, painting or any click handler, because they read
  /// _jViewComment and _jViewItem. Both are null until the first bind and are set to null again in
  /// Disposed.
  /// </summary>
  internal sealed class JViewComment : LightContainer
  {
    private readonly IJViewActions _jViewActions;
    /// <summary>
    /// Stored by SetJViewItem and only read through Indent; Layout does not use it.
    /// </summary>
    private int _indent;
    private readonly LightImageDefault _avatarImage;
    private readonly LightImage _externalUserImage;
    private readonly LightImage _unreadImage;
    private readonly LightLabel _authorLabel;
    private readonly LightLabel _timeLabel;
    private readonly OutcomeItemList _outcomeItemList;
    private readonly LightImage _replyImage;
    private readonly LightLabel _replyLabel;
    private readonly LightLabel _likeCountLabel;
    private readonly LightLabel _likeLabel;
    private readonly LightImage _likeImage;
    private readonly LightLabel _actionsLabel;
    private readonly LightImage _actionsImage;
    private readonly LightLabel _inResponseToLabel;
    private readonly LightLabelLinkLabel _onBehalfOfLabel;
    private readonly LightImage _helpfulAnswerImage;
    private readonly LightImage _correctAnswerImage;
    private readonly HtmlLightControl _htmlControl;
    /// <summary>
    /// Replaced on every bind, and null when the comment has no attachments. Layout checks for that
    /// null before placing it.
    /// </summary>
    private JViewAttachments _jViewAttachments;
    private IJViewJson _jViewItem;
    private ICommentJson _jViewComment;
    /// <summary>
    /// True when the comment's author Id equals the item author's Id. PaintBackground draws the
    /// blue bar for this only when neither answer badge is visible.
    /// </summary>
    private bool _sameAuthorAsItem;
    /// <summary>
    /// Null unless a highlight is running. It is passed to PaintCommentBox on every paint, and
    /// HighlightAnimationTick lowers its alpha.
    /// </summary>
    private System.Drawing.SolidBrush _highlightBrush;
    private LightAnimation _highlightAnimation;
    /// <summary>
    /// Owner callback taking a comment id string and a flag. OnInResponseToClick passes the parent
    /// comment id with false.
    /// </summary>
    private readonly Action<string, bool> _scrollToComment;


    /// <summary>
    /// Creates every child once and wires its click handler. Content comes later from SetJViewItem,
    /// which can be called again to rebind the same instance.
    /// </summary>
    public JViewComment(IJViewActions jViewActions, Action<string, bool> scrollToComment)
      : base(false, false)
    {
      _scrollToComment = scrollToComment;
      _jViewActions = jViewActions;

      // The 32x32 size is scaled by HiDpiUtils so the avatar keeps its proportion at high DPI.
      _avatarImage = new LightImageDefault(CachedResources.AvatarDefault, true)
      {
        SizeMode = LightImageSizeMode.AlignCenter,
        Size = HiDpiUtils.ScaleValue(new System.Drawing.Size(32, 32))
      };
      // The avatar and the author label both open the comment author's contact.
      _avatarImage.Click += OnAuthorClick;
      AddChildControl(_avatarImage);

      _externalUserImage = new LightImage(CommonUI.GalleryImages.Common16Images.ExternalUser);
      AddChildControl(_externalUserImage);

      _unreadImage = new LightImage(CommonUI.GalleryImages.JViewImages.UnreadIcon);
      AddChildControl(_unreadImage);

      _authorLabel = new LightLabel(null, RenderUtils.Segoe9, RenderUtils.LinkBlueColor, true) { HoverFont = RenderUtils.Segoe9Underline };
      _authorLabel.Click += OnAuthorClick;
      AddChildControl(_authorLabel);

      _timeLabel = new LightLabel(null, RenderUtils.Segoe8, RenderUtils.LightBlackColor, true) { HoverFont = RenderUtils.Segoe8Underline };
      _timeLabel.Click += OnTimeClick;
      AddChildControl(_timeLabel);

      _outcomeItemList = new OutcomeItemList();
      AddChildControl(_outcomeItemList);

      _replyImage = new LightImage(CommonUI.GalleryImages.JViewImages.ReplySimple, true);
      _replyImage.Click += OnReplyClick;
      AddChildControl(_replyImage);

      _replyLabel = new LightLabel(GStrings.O_JView_Comment_Reply_Button, RenderUtils.Segoe9, RenderUtils.LinkBlueColor, true) { HoverFont = RenderUtils.Segoe9Underline };
      _replyLabel.Click += OnReplyClick;
      AddChildControl(_replyLabel);

      _likeImage = new LightImage(CommonUI.GalleryImages.JViewImages.LikeSimple, true);
      _likeImage.Click += OnLikeClick;
      AddChildControl(_likeImage);

      _likeLabel = new LightLabel(GStrings.Like, RenderUtils.Segoe9, RenderUtils.LinkBlueColor, true) { HoverFont = RenderUtils.Segoe9Underline };
      _likeLabel.Click += OnLikeClick;
      AddChildControl(_likeLabel);

      _likeCountLabel = new LightLabel(null, RenderUtils.Segoe9, RenderUtils.LinkBlueColor, true) { HoverFont = RenderUtils.Segoe9Underline };
      _likeCountLabel.Click += OnLikeCountClick;
      AddChildControl(_likeCountLabel);

      _actionsLabel = new LightLabel(GStrings.O_JView_Actions, RenderUtils.Segoe9, RenderUtils.LinkBlueColor, true) { HoverFont = RenderUtils.Segoe9Underline };
      _actionsLabel.Click += OnActionsClick;
      AddChildControl(_actionsLabel);

      _actionsImage = new LightImage(CommonUI.GalleryImages.JViewImages.GearSimple, true);
      _actionsImage.Click += OnActionsClick;
      AddChildControl(_actionsImage);

      _inResponseToLabel = new LightLabel(null, RenderUtils.Segoe8, RenderUtils.LightBlackColor, true) { HoverFont = RenderUtils.Segoe8Underline };
      _inResponseToLabel.Click += OnInResponseToClick;
      AddChildControl(_inResponseToLabel);

      // Takes a plain font and colour plus a link font and colour. Its click handler receives the
      // index of the link that was clicked.
      _onBehalfOfLabel = new LightLabelLinkLabel(RenderUtils.Segoe8, RenderUtils.LightBlackColor, RenderUtils.Segoe8, RenderUtils.LightBlueColor)
      {
        Format = TextFormatFlags.WordBreak,
        HoverFont = RenderUtils.Segoe8Underline
      };
      _onBehalfOfLabel.Click += OnOnBehalfOfClick;
      AddChildControl(_onBehalfOfLabel);

      // Layout places both answer badges partly above the container's top and past its right edge.
      _helpfulAnswerImage = new LightImage(CommonUI.GalleryImages.JViewImages.HelpfulAnswer) { IgnoreImplicitClipBounds = true };
      AddChildControl(_helpfulAnswerImage);

      _correctAnswerImage = new LightImage(CommonUI.GalleryImages.JViewImages.CorrectAnswer) { IgnoreImplicitClipBounds = true };
      AddChildControl(_correctAnswerImage);

      _htmlControl = new HtmlLightControl();
      // A click on an invalid link in the body opens the comment link, the same as clicking the
      // time label.
      _htmlControl.InvalidLinkClicked += OnHtmlInvalidLinkClicked;
      AddChildControl(_htmlControl);
    }

    /// <summary>
    /// Throws before the first SetJViewItem and after Disposed, because _jViewComment is null then.
    /// </summary>
    public string Id
    {
      get { return _jViewComment.Id; }
    }

    public int Indent
    {
      get { return _indent; }
    }

    /// <summary>
    /// Bind order matters: the answer badges' Visible flags are set before SetActionsDropdown,
    /// which reads them to decide which mark/unmark actions to offer.
    /// </summary>
    public void SetJViewItem(IJViewJson jViewItem, ICommentJson jViewComment, DiskImageCache imageCache, DateTime currentTime, int indent = 0)
    {
      _jViewItem = jViewItem;
      _jViewComment = jViewComment;
      _indent = indent;

      DateTime createdTime = jViewComment.CreationDate;

      // Shown when the comment is not older than currentTime. With currentTime at 10:00, a comment
      // at 10:05 gets UnreadIcon, one at exactly 10:00 gets CurrentIcon, and one at 9:59 shows
      // nothing.
      _unreadImage.Visible = currentTime <= createdTime;

      if (_unreadImage.Visible)
      {
        _unreadImage.ImagePart = currentTime == createdTime ? CommonUI.GalleryImages.JViewImages.CurrentIcon : CommonUI.GalleryImages.JViewImages.UnreadIcon;
      }

      IContactJson author = jViewComment.Author;
      string authorName = author.DisplayName;

      _authorLabel.Text = authorName;
      _externalUserImage.Visible = author.Json.TryGetBoolean("external");

      // Reset first so a rebind does not keep the previous comment's on-behalf-of text.
      _onBehalfOfLabel.Visible = false;

      // originId is looked up among the users in the item JSON. The Tag pairs the author with the
      // origin user, so OnOnBehalfOfClick selects the author for link index 0 and the origin user
      // for any other index.
      var onBehalfOfUser = JViewUtils.TryGetUserById(jViewItem.Json, jViewComment.Json.TryGetString("originId"));
      if (onBehalfOfUser != null)
      {
        string originName = onBehalfOfUser.TryGetString("displayName") ?? onBehalfOfUser.TryGetString("userName", true);
        _onBehalfOfLabel.LabelColor = JViewUtils.DarRedColor;
        _onBehalfOfLabel.SetText(GStrings.O_JView_OnBehalfOf_Label, authorName, originName);
        _onBehalfOfLabel.Tag = Tuple.Create(author, (IContactJson)new MinevioContactJson(onBehalfOfUser));
        _onBehalfOfLabel.Visible = true;
      }

      // Minevio contacts take their avatar from the item JSON; other contacts load it from
      // AvatarUrl. The default image is reassigned on each bind because a rebind may switch
      // between the two kinds.
      if (author is MinevioContactJson)
      {
        _avatarImage.DefaultImage = CachedResources.AvatarDefault;
        CommonJViewUtils.LoadAvaterImage(_jViewItem.Json, _avatarImage, author.Json, imageCache);
      }
      else
      {
        _avatarImage.DefaultImage = EltaRel.Properties.CachedResources.ProducteevDefaultAvatar_48;
        CommonUiUtils.LoadAvaterImage(author.AvatarUrl, _avatarImage, imageCache);
      }

      // The label shows a friendly date. The tooltip uses the full date/time pattern "F" of the
      // current culture.
      _timeLabel.Text = CommonUiUtils.ToNiceDateString(createdTime, true);
      _timeLabel.TooltipText = createdTime.ToString("F");

      _replyLabel.Visible = _replyImage.Visible = !jViewComment.ReplayDisabled;

      // One flag shows or hides the like label, image and count together. When they are shown,
      // likeNotAllowed only disables the label and image; the count stays clickable.
      _likeLabel.Visible = _likeImage.Visible = _likeCountLabel.Visible = !jViewComment.LikeDisabled;
      if (_likeLabel.Visible)
      {
        JViewUtils.UpdateLikeButtons(jViewComment.Json, _likeLabel, _likeCountLabel);
        _likeLabel.Enabled = _likeImage.Enabled = !jViewComment.Json.TryGetBoolean("likeNotAllowed");
      }

      // A missing parentId is read as 0 and looked up like any other id. The label appears only
      // when both the parent comment and its user are found, and its Tag keeps the long id for
      // OnInResponseToClick.
      long parentCommentId = jViewComment.Json.TryGetLong("parentId", 0);
      var parentComment = JViewUtils.GetCommentById(jViewItem.Json, parentCommentId);

      _inResponseToLabel.Visible = parentComment != null;
      if (parentComment != null)
      {
        var inResponseToUser = JViewUtils.TryGetUserById(jViewItem.Json, parentComment.TryGetString("userId"));
        _inResponseToLabel.Visible = inResponseToUser != null;
        if (inResponseToUser != null)
        {
          _inResponseToLabel.Text = string.Format(GStrings.O_JView_Comment_InResponseTo_Label, inResponseToUser.TryGetString("displayName") ?? inResponseToUser.TryGetString("userName", true));
          _inResponseToLabel.Tag = parentCommentId;
        }
      }

      _htmlControl.SetHtml(jViewComment.Body, imageCache);

      // The previous attachments control is disposed on every bind. A new one is added only for a
      // non-empty array, so Layout sees null otherwise.
      _jViewAttachments.SafeDispose(true);
      _jViewAttachments = null;

      var attachments = _jViewComment.Attachments;
      if (attachments != null && attachments.Length > 0)
      {
        _jViewAttachments = new JViewAttachments();
        _jViewAttachments.SetJViewItem(attachments);
        AddChildControl(_jViewAttachments);
      }

      // The two flags are computed independently. If both are true, PaintBackground gives the
      // correct-answer colours precedence.
      _helpfulAnswerImage.Visible = JViewUtils.IsHelpfulAnswer(jViewItem.Json, jViewComment.Json);
      _correctAnswerImage.Visible = JViewUtils.IsCorrectAnswer(jViewItem.Json, jViewComment.Json);

      _sameAuthorAsItem = jViewItem.Author.Id == author.Id;

      // Outcome data must be set before Layout runs, because Layout reads the list's Visible flag
      // and Height.
      SetOutcomeData(jViewItem.Json, jViewComment.Json);

      SetActionsDropdown(jViewItem.Json, jViewComment.Json);
    }

    /// <summary>
    /// Disposes any running animation and brush, so a repeated call restarts the fade from full
    /// opacity. longHighlight picks 2000 instead of 800 as the animation's first argument.
    /// </summary>
    public void Hightlight(bool longHighlight)
    {
      _highlightAnimation.SafeDispose();
      _highlightBrush.SafeDispose();

      _highlightBrush = new System.Drawing.SolidBrush(System.Drawing.Color.FromArgb(253, 245, 176));
      _highlightAnimation = new LightAnimation(longHighlight ? 2000 : 800, 10, HighlightAnimationTick, HighlightAnimationEnd);
    }

    /// <summary>
    /// Builds the outcome list from the item and comment JSON and hands it four callbacks. Remove
    /// and set-successor reload or report errors; update passes an empty callback, so nothing
    /// follows it here.
    /// </summary>
    private void SetOutcomeData(JsonObject itemJson, JsonObject commentJson)
    {
      List<Outcome> outcomes = CommonJViewUtils.GetOutcomesFromJson(itemJson, commentJson);

      _outcomeItemList.UpdateData(outcomes, (outcome) => _jViewActions.RemoveOutcome(outcome.OutcomeId, OnRemoveOutcomeCallback),
                                            (outcome, type) => _jViewActions.SetOutcomeSuccessor(outcome.OutcomeId, itemJson, true, type, OnSetOutcomeCallback),
                                             (outcome) => _jViewActions.UpdateOutCome(outcome, delegate { }),
                                             () => _jViewActions.GetServiceProvider());
    }

    /// <summary>
    /// Builds the actions menu. The list is stored in _actionsLabel.Tag for OnActionsClick, and the
    /// actions controls are hidden when the list is empty.
    /// </summary>
    private void SetActionsDropdown(JsonObject jViewItem, JsonObject jViewComment)
    {
      JsonObject[] suggestedOutcomes = jViewItem.TryGetArray("possibleChildOutcomeTypes", true);
      JsonObject[] currentOutcomes = jViewComment.TryGetArray("outcomes", true);
      Action<OutcomeTypes> setAction = (outcomeType) => _jViewActions.SetOutcome(jViewItem, jViewComment, outcomeType, OnSetOutcomeCallback);
      List<DisplayAction> actions = CommonJViewUtils.PrepareOutcomeActionsList(suggestedOutcomes, currentOutcomes, setAction);

      // Correct and helpful answer actions are offered only when the item allows managing question
      // state.
      if (jViewItem.TryGetBoolean("canManageQuestionState"))
      {
        bool hasCorrectAnswerId = jViewItem.Dictionary.ContainsKey("correctAnswerId");
        bool isCorrect = _correctAnswerImage.Visible;
        bool isHelpful = _helpfulAnswerImage.Visible;

        // Offered when not disabled, the comment is not helpful, and the item has no
        // correctAnswerId or this comment is the correct one. So when another comment is already
        // correct, this one gets no action; the correct comment gets the unmark text.
        if (!jViewItem.TryGetBoolean("markCorrectAnswerDisabled") && !isHelpful && (!hasCorrectAnswerId || isCorrect))
        {
          // isCorrect is captured when the list is built, so the action toggles from the state
          // shown at bind time. The cast requires the bound comment to be a MinevioCommentJson.
          actions.Add(new DisplayAction(isCorrect ? GStrings.O_JView_ActionUnmarkCorrectAnswer : GStrings.O_JView_ActionMarkCorrectAnswer, () => _jViewActions.MarkAnswer((MinevioCommentJson)_jViewComment, true, !isCorrect, OnMarkAnswerCallback)));
        }

        // Never offered on a correct answer. Unmarking a helpful comment is always allowed;
        // marking requires room under maxHelpfulLimit.
        if (!jViewItem.TryGetBoolean("markHelpfulAnswersDisabled") && !isCorrect)
        {
          bool invokePossible = true;
          if (!isHelpful)
          {
            int maxHelpfulLimit = jViewItem.TryGetInteger("maxHelpfulLimit", 0);
            var helpfullIds = jViewItem.TryGetArray("helpfulAnswerIds", false);

            // With a limit of 3, two ids allow marking and three do not. A missing limit reads as
            // 0, which blocks marking.
            invokePossible = maxHelpfulLimit > 0 && (helpfullIds == null || helpfullIds.Length < maxHelpfulLimit);
          }

          if (invokePossible)
          {
            actions.Add(new DisplayAction(isHelpful ? GStrings.O_JView_ActionUnmarkHelpfulAnswer : GStrings.O_JView_ActionMarkHelpfulAnswer, () => _jViewActions.MarkAnswer((MinevioCommentJson)_jViewComment, false, !isHelpful, OnMarkAnswerCallback)));
          }
        }
      }

      _actionsImage.Visible = _actionsLabel.Visible = actions.Count > 0;
      _actionsLabel.Tag = actions;
    }

    /// <summary>
    /// On success the whole view reloads, which rebinds this comment. On failure an error popup
    /// opens over the parent control.
    /// </summary>
    private void OnMarkAnswerCallback(bool successful)
    {
      if (successful)
      {
        _jViewActions.ReloadData();
      }
      else
      {
        JViewUtils.ShowMessagePopup(GetParentControl(), GStrings.O_JView_ActionMarkAnswer_Error, 15000, MessageLevel.Error);
      }
    }

    private void OnAuthorClick(LightComponent control, LightMouseEventArgs e)
    {
      _jViewActions.SelectContact(_jViewComment.Author);
    }

    /// <summary>
    /// Tag is the (author, origin user) pair set in SetJViewItem.
    /// </summary>
    private void OnOnBehalfOfClick(LightLabelLinkLabel control, int linkIndex, LightMouseEventArgs e)
    {
      var tags = (Tuple<IContactJson, IContactJson>)control.Tag;
      _jViewActions.SelectContact(linkIndex == 0 ? tags.Item1 : tags.Item2);
    }

    private void OnTimeClick(LightComponent control, LightMouseEventArgs e)
    {
      _jViewActions.OpenCommentLink(_jViewItem, _jViewComment);
    }

    private void OnHtmlInvalidLinkClicked(object sender, EventArgs eventArgs)
    {
      _jViewActions.OpenCommentLink(_jViewItem, _jViewComment);
    }

    private void OnReplyClick(LightComponent control, LightMouseEventArgs e)
    {
      _jViewActions.AddComment(_jViewItem, _jViewComment);
    }

    private void OnLikeClick(LightComponent control, LightMouseEventArgs e)
    {
      JViewUtils.ExecuteLikeCallAsync(this, _jViewComment.Json, _jViewActions, _likeImage, _likeLabel, _likeCountLabel);
    }

    private void OnLikeCountClick(LightComponent control, LightMouseEventArgs e)
    {
      // Opens the liked-users dropdown 3 pixels below the count label, using its scroll-adjusted
      // top plus its height.
      JViewUtils.ShowUsersLikedDropdown(_jViewComment.Json, _jViewActions, GetParentControl(), _likeCountLabel.LeftDeep, _likeCountLabel.TopDeepScroll + _likeCountLabel.Height + 3);
    }

    private void OnActionsClick(LightComponent control, LightMouseEventArgs e)
    {
      // The chosen action runs through InvokeFormAsync, not directly inside the popup's selection
      // callback. The popup size is capped at a DPI-scaled 220x250.
      var popup = new PopupListLargeDropDown<DisplayAction>(true, (index, action) => SolvaTraContext.Context.InvokeFormAsync(() => action.Action())) { MaximumSize = HiDpiUtils.ScaleValue(new System.Drawing.Size(220, 250)) };
      // Reads the list that SetActionsDropdown stored during the last bind.
      popup.SetOptions((List<DisplayAction>)_actionsLabel.Tag);
      ((PopupForm)popup).ShowPopup(GetParentControl(), control.LeftDeep, control.BottomDeepScroll + 3);
    }

    private void OnInResponseToClick(LightComponent control, LightMouseEventArgs e)
    {
      // The Tag holds the parent comment id as a long and is turned into an invariant-culture
      // string for the owner's scroll callback.
      _scrollToComment(((long)_inResponseToLabel.Tag).ToString(CultureInfo.InvariantCulture), false);
    }

    /// <summary>
    /// Same pattern as OnMarkAnswerCallback, with an outcome-specific error message.
    /// </summary>
    private void OnSetOutcomeCallback(bool successful)
    {
      if (successful)
      {
        _jViewActions.ReloadData();
      }
      else
      {
        JViewUtils.ShowMessagePopup(GetParentControl(), GStrings.JView_ActionSetOutcome_Error, 15000, MessageLevel.Error);
      }
    }

    /// <summary>
    /// Same pattern again, with the remove-outcome error message.
    /// </summary>
    private void OnRemoveOutcomeCallback(bool successful)
    {
      if (successful)
      {
        _jViewActions.ReloadData();
      }
      else
      {
        JViewUtils.ShowMessagePopup(GetParentControl(), GStrings.JView_ActionRemoveOutcome_Error, 15000, MessageLevel.Error);
      }
    }

    /// <summary>
    /// The box starts 8 pixels left of the author label, leaving the avatar column outside it.
    /// _highlightBrush is null whenever no highlight is running.
    /// </summary>
    protected override void PaintBackground(System.Drawing.Graphics g, System.Drawing.Rectangle clipRectangle)
    {
      JViewUtils.PaintCommentBox(g, _authorLabel.LeftDeep - 8, TopDeepScroll, Width - _authorLabel.Left + 4, Height, _highlightBrush);

      if (_helpfulAnswerImage.Visible || _correctAnswerImage.Visible)
      {
        // Draws a 4-pixel strip 8 pixels in from the right edge: green for a correct answer,
        // yellow for a helpful one.
        System.Drawing.Brush brushToUse = _correctAnswerImage.Visible ? JViewUtils.GreenBrush : JViewUtils.YellowBrush;
        System.Drawing.Pen penToUse = _correctAnswerImage.Visible ? JViewUtils.GreenPen : JViewUtils.YellowPen;

        g.FillRectangle(brushToUse, RightDeep - 8, TopDeepScroll + 1, 4, Height - 6);
        g.DrawLine(penToUse, RightDeep - 8, TopDeepScroll + 1, RightDeep - 8, BottomDeepScroll - 6);
        g.DrawLine(penToUse, RightDeep - 4, TopDeepScroll + 1, RightDeep - 4, BottomDeepScroll - 6);
      }
      else if (_sameAuthorAsItem)
      {
        // For a comment by the item's author, only a blue strip with one edge line is drawn.
        g.FillRectangle(JViewUtils.BlueBrush, RightDeep - 8, TopDeepScroll + 1, 4, Height - 6);
        g.DrawLine(JViewUtils.LightBluePen, RightDeep - 8, TopDeepScroll + 1, RightDeep - 8, BottomDeepScroll - 6);
      }
    }

    /// <summary>
    /// curBottomY tracks where the next row starts, and finalBottomY tracks the bottom of the last
    /// placed element. The order is header line, in-response-to, on-behalf-of, outcomes, body,
    /// attachments, then the action row from right to left.
    /// </summary>
    protected override void Layout()
    {
      // The badge overlaps the avatar's bottom-right corner by two thirds of its size. A 16-pixel
      // image gives an offset of 32/3 = 10 pixels inside the right and bottom edges.
      _externalUserImage.Location = new System.Drawing.Point(_avatarImage.Right - (2 * _externalUserImage.Width / 3), _avatarImage.Bottom - (2 * _externalUserImage.Height / 3));
      // X is computed from the avatar's width rather than its position. With a 32-pixel avatar and
      // a 10-pixel image, X is 11, and the image sits 12 pixels below the avatar.
      _unreadImage.Location = new System.Drawing.Point((_avatarImage.Right - _avatarImage.Left - _unreadImage.Width) / 2, _avatarImage.Bottom + 12);

      // Both badges share one spot, DPI-scaled 12 pixels past the right edge and 10 pixels above
      // the top.
      _helpfulAnswerImage.Location = _correctAnswerImage.Location = new System.Drawing.Point(Width - _helpfulAnswerImage.Width + HiDpiUtils.ScaleValue(12), HiDpiUtils.ScaleValue(-10));

      _authorLabel.Location = new System.Drawing.Point(_avatarImage.Right + 18, 8);
      // The author and time labels are limited to the space left of the badge, so their text does
      // not run under it.
      _authorLabel.MaxWidth = _helpfulAnswerImage.Left - _authorLabel.Left - 10;
      _authorLabel.PerformLayout();

      _timeLabel.Location = new System.Drawing.Point(_authorLabel.Right, _authorLabel.Top + 1);
      _timeLabel.MaxWidth = _helpfulAnswerImage.Left - _timeLabel.Left - 8;
      _timeLabel.PerformLayout();

      // Tried on the header line first. If it would pass the badge's left edge, it moves to its
      // own line under the author.
      _inResponseToLabel.Location = new System.Drawing.Point(_timeLabel.Right, _timeLabel.Top);
      _inResponseToLabel.PerformLayout();

      int curBottomY = _authorLabel.Bottom;
      if (_inResponseToLabel.Right > _helpfulAnswerImage.Left)
      {
        _inResponseToLabel.Location = new System.Drawing.Point(_authorLabel.Left, _authorLabel.Bottom + 3);
        _inResponseToLabel.MaxWidth = _helpfulAnswerImage.Left - _inResponseToLabel.Left - 8;
        _inResponseToLabel.PerformLayout();
        curBottomY = _inResponseToLabel.Bottom;
      }

      if (_onBehalfOfLabel.Visible)
      {
        _onBehalfOfLabel.Location = new System.Drawing.Point(_authorLabel.Left, curBottomY + 7);
        _onBehalfOfLabel.MaxWidth = _helpfulAnswerImage.Left - _onBehalfOfLabel.Left;
        _onBehalfOfLabel.PerformLayout();
        curBottomY = _onBehalfOfLabel.Bottom;
      }

      if (_outcomeItemList.Visible)
      {
        _outcomeItemList.Left = _authorLabel.Left + 3;
        _outcomeItemList.Top = curBottomY + HiDpiUtils.ScaleValue(5);
        _outcomeItemList.MaxWidth = Width - _outcomeItemList.Left - 8;
        _outcomeItemList.PerformLayout();
        // An outcome list with zero height does not push the body down.
        if (_outcomeItemList.Height > 0)
        {
          curBottomY = _outcomeItemList.Bottom;
        }
      }

      _htmlControl.Location = new System.Drawing.Point(_authorLabel.Left + 3, curBottomY + 9);
      _htmlControl.MaxWidth = Width - _htmlControl.Left - 8;
      // The clip rectangle starts at the body's left edge, is 2 pixels wider than MaxWidth and has
      // unbounded height.
      _htmlControl.ClipBounds = new System.Drawing.Rectangle(_htmlControl.LeftDeep, 0, _htmlControl.MaxWidth + 2, int.MaxValue);
      _htmlControl.PerformLayout();

      // The action row starts 12 pixels below the body, or 8 below the attachments when present.
      curBottomY = _htmlControl.Bottom + 12;
      int finalBottomY = curBottomY;
      if (_jViewAttachments != null)
      {
        _jViewAttachments.Location = new System.Drawing.Point(_avatarImage.Right + 4, curBottomY);
        _jViewAttachments.MaxWidth = Width - _jViewAttachments.Left - 15;
        _jViewAttachments.PerformLayout();
        curBottomY = _jViewAttachments.Bottom + 8;
        finalBottomY = _jViewAttachments.Bottom;
      }

      // nextBound is the left edge of the group placed last, so each group is right-aligned
      // against the previous one.
      int rightBound = Width - 4;
      int nextBound = rightBound;

      if (_replyLabel.Visible)
      {
        _replyLabel.Location = new System.Drawing.Point(nextBound - _replyLabel.Width - 12, curBottomY);
        _replyImage.Location = new System.Drawing.Point(_replyLabel.Left - _replyImage.Width, curBottomY);
        nextBound = _replyImage.Left;
        finalBottomY = _replyLabel.Bottom;
      }

      if (_likeLabel.Visible)
      {
        // Layout runs before Width is read, because UpdateLikeButtons may have changed the count
        // text.
        _likeCountLabel.PerformLayout();
        _likeCountLabel.Location = new System.Drawing.Point(nextBound - _likeCountLabel.Width - 7, curBottomY);
        _likeLabel.PerformLayout();
        _likeLabel.Location = new System.Drawing.Point(_likeCountLabel.Left - _likeLabel.Width + 1, curBottomY);
        _likeImage.Location = new System.Drawing.Point(_likeLabel.Left - _likeImage.Width, curBottomY);

        // When the like group would cross the author label's left edge, it wraps to a new row 3
        // pixels lower, right-aligned 12 pixels from rightBound.
        if (_likeImage.Left < _authorLabel.Left)
        {
          curBottomY = _likeLabel.Bottom + 3;
          _likeCountLabel.Location = new System.Drawing.Point(rightBound - _likeCountLabel.Width - 12, curBottomY);
          _likeLabel.Location = new System.Drawing.Point(_likeCountLabel.Left - _likeLabel.Width + 1, curBottomY);
          _likeImage.Location = new System.Drawing.Point(_likeLabel.Left - _likeImage.Width, curBottomY);
        }

        nextBound = _likeImage.Left;
        finalBottomY = _likeLabel.Bottom;
      }

      if (_actionsLabel.Visible)
      {
        _actionsLabel.PerformLayout();
        _actionsLabel.Location = new System.Drawing.Point(nextBound - _actionsLabel.Width - 7, curBottomY);
        _actionsImage.Location = new System.Drawing.Point(_actionsLabel.Left - _actionsImage.Width, curBottomY);

        // The actions group wraps the same way when it would cross the author label's left edge.
        if (_actionsImage.Left < _authorLabel.Left)
        {
          curBottomY = _actionsLabel.Bottom + 3;
          _actionsLabel.Location = new System.Drawing.Point(rightBound - _actionsLabel.Width - 12, curBottomY);
          _actionsImage.Location = new System.Drawing.Point(_actionsLabel.Left - _actionsImage.Width, curBottomY);
        }

        finalBottomY = _actionsLabel.Bottom;
      }

      // Height is at least a DPI-scaled 70, so a short comment still fits the avatar and unread
      // icon.
      Height = Math.Max(finalBottomY + 12, HiDpiUtils.ScaleValue(70));
    }

    private void HighlightAnimationTick(long elapsed, double completeRation)
    {
      // Alpha stays 255 until 30% of the animation, then drops by 364 per unit of progress,
      // keeping the brush's RGB. At 0.65 it is 127, and at 1.0 it is 0.
      _highlightBrush.Color = System.Drawing.Color.FromArgb((int)(255 - (364 * Math.Max(completeRation - 0.3, 0))), _highlightBrush.Color);
      InvalidateUi(false);
    }

    /// <summary>
    /// Disposes and nulls both objects so PaintBackground stops using the brush. It then repaints
    /// once more to clear the highlight.
    /// </summary>
    private void HighlightAnimationEnd()
    {
      _highlightBrush.SafeDispose();
      _highlightBrush = null;

      _highlightAnimation.SafeDispose();
      _highlightAnimation = null;

      InvalidateUi(false);
    }

    /// <summary>
    /// Drops the JSON references. Id and the click handlers must not be used after this.
    /// </summary>
    protected override void Disposed()
    {
      _jViewItem = null;
      _jViewComment = null;

      base.Disposed();
    }
  }
}
