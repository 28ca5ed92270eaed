/*
 * Shows which social profile, if any, is linked to the current contact for one provider, and lets
 * the user search for and pick another. UpdateData fills the collapsed row from a data context.
 * The edit link switches into an editing state that makes the row taller, shows a search box and a
 * results list, and subscribes to the search handler's results. Typed text drives SearchProfiles,
 * results come back through OnNewSearchResults, and clicking a result links it, with a merge
 * dialog as the fallback when another contact already holds that profile. Layout and
 * PaintBackground both branch on the same _isEditing flag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CommonUI;
using CommonUI.LightUi;
using CommonUI.Misc;
using SolvaTra.Common.Objects.Social;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Social;
using SolvaTra.Outlook.Common.Strings;

namespace EltaRel.UI.Entity
{
    internal sealed class ProfileItem : LightContainer
    {
        /// <summary>
        /// Height of the collapsed row; the vertical centring in Layout and the separator in
        /// PaintBackground are measured against this band even while editing.
        /// </summary>
        private static readonly int _originalHeight = HiDpiUtils.ScaleValue(50);
        /// <summary>
        /// Height while editing; the space below _originalHeight holds the search label, text box
        /// and results list.
        /// </summary>
        private static readonly int _editingHeight = HiDpiUtils.ScaleValue(190);
        private static readonly Color _backColor = Color.FromArgb(252, 252, 252);

        private readonly LightImage _icon;
        private readonly LightImage _searchImage;
        private readonly LightLabel _providerName;
        private readonly LightImageDefault _avatar;
        private readonly LightLabel _displayName;
        private readonly LightLabel _reason;
        private readonly LightLabel _searchInfo;
        private readonly LightImage _reasonIcon;
        private readonly LightLabel _editLink;
        private readonly LightImageAnimated _loadingCircleImage;

        /// <summary>
        /// Passed to the search handler and to every LinkProfile call.
        /// </summary>
        private readonly IntPtr _explorerId;
        private readonly string _providerId;

        private readonly ProfilesSearchResults _searchResults;
        private readonly SolidBrush _backBrush;
        /// <summary>
        /// A real WinForms TextBox rather than a light component, so it is added to the hosting
        /// Control in ParentControlSet instead of through AddChildControl.
        /// </summary>
        private readonly TextBox _textBox;
        private readonly SearchProfilesHandler _searchHandler;

        /// <summary>
        /// Changed only by OpenEditMode and CloseEditingMode.
        /// </summary>
        private bool _isEditing;
        private Uri _profileUri;
        /// <summary>
        /// Last id seen by UpdateData; it is compared there to decide on a re-layout and is handed
        /// to the results list on every update.
        /// </summary>
        private SocialProfileId _profileId;
        /// <summary>
        /// Prefilled into the search box when editing opens.
        /// </summary>
        private string _entityDisplayName;

        public ProfileItem(IntPtr explorerId, string providerId, string providerName) : base(false, false)
        {
            _explorerId = explorerId;
            _providerId = providerId;
            _backBrush = new SolidBrush(_backColor);
            _searchHandler = new SearchProfilesHandler(explorerId, providerId);

            Image providerIcon = OutlookUiUtils.GetProviderIcon(_providerId);
            _icon = new LightImage(providerIcon, false);

            _providerName = new LightLabel(providerName, RenderUtils.Segoe9Bold, Color.Black, false);
            _avatar = new LightImageDefault(CommonUI.Properties.CachedResources.AvatarDefault, false)
                      {
                          SizeMode = LightImageSizeMode.AutoSize
                      };
            _displayName = new LightLabel(null, RenderUtils.Segoe10, RenderUtils.BlackColor, false);
            // Clicks only register while a profile is shown, because UpdateData sets HandleMouse
            // to false when there is none.
            _displayName.Click += OnDisplayNameClicked;

            _reason = new LightLabel(null, RenderUtils.Segoe8, RenderUtils.LightBlackColor, false);
            _reasonIcon = new LightImage(CommonUI.GalleryImages.Common16Images.Question, false);

            _editLink = new LightLabel(OStrings.EntityEditor_Edit, RenderUtils.Segoe9, RenderUtils.LightBlueColor, true);
            _editLink.HoverFont = RenderUtils.Segoe9Underline;
            _editLink.Click += OnEditLinkClicked;

            _searchInfo = new LightLabel(OStrings.EntityEditor_SearchManually, RenderUtils.Segoe9, RenderUtils.BlackColor, false);
            _searchInfo.Visible = false;
            _searchImage = new LightImage(CommonUI.GalleryImages.Common13Images.SearchGrey, false);
            _searchImage.Visible = false;
            _searchResults = new ProfilesSearchResults();
            _searchResults.Visible = false;
            _searchResults.ProfileClicked += OnProfileClicked;

            // TextChanged fires on every keystroke and also when OpenEditMode and CloseEditingMode
            // assign Text, so opening starts a search and closing cancels one.
            _textBox = new ExtendedTextBox();
            _textBox.Width = HiDpiUtils.ScaleValue(200);
            _textBox.Font = RenderUtils.Segoe9;
            _textBox.ForeColor = RenderUtils.BlackColor;
            _textBox.BorderStyle = BorderStyle.None;
            _textBox.TextChanged += OnSearchTextChange;
            _textBox.Visible = false;

            _loadingCircleImage = new LightImageAnimated(CommonUI.Properties.CachedResources.LoadingCircle, false);
            _loadingCircleImage.Visible = false;

            AddChildControl(_icon);
            AddChildControl(_providerName);
            AddChildControl(_avatar);
            AddChildControl(_displayName);

            AddChildControl(_reason);
            AddChildControl(_reasonIcon);

            AddChildControl(_editLink);
            AddChildControl(_searchInfo);
            AddChildControl(_searchImage);
            AddChildControl(_searchResults);

            AddChildControl(_loadingCircleImage);

            Height = _originalHeight;
        }

        /// <summary>
        /// The text box can only be hosted once a parent Control exists; if none is found it is
        /// never added.
        /// </summary>
        protected override void ParentControlSet()
        {
            base.ParentControlSet();
            Control parentControl = GetParentControl();
            if (parentControl != null)
                parentControl.Controls.Add(_textBox);
        }

        /// <summary>
        /// Splits on whether the provider has a non-empty linked id: either the profile's name,
        /// avatar and match reason are shown, or a placeholder name with the reason hidden.
        /// </summary>
        public void UpdateData(SocialBarDataContext dataContext)
        {
            SocialProfileId profileId = dataContext.GetProfileId(_providerId);
            if (profileId != null && !profileId.IsEmpty)
            {
                SocialProfile profile = dataContext.GetProfile(profileId);
                _avatar.SetPrimaryImage(dataContext.GetProfileAvatar(profileId));
                _profileUri = profile.ProfileUri;

                _displayName.Text = profile.DisplayName;
                _displayName.HoverFont = RenderUtils.Segoe10Underline;
                _displayName.HandleMouse = true;
                _reason.Visible = true;
                _reasonIcon.Visible = true;
                _reason.Text = GetTextForConnectionSource(profileId.ConnectionSource);
                _reasonIcon.TooltipText = profileId.ConnectionSourceData;
            }
            else
            {
                // The cast selects the string overload of SetPrimaryImage, leaving the default
                // avatar.
                _avatar.SetPrimaryImage((string)null);
                _profileUri = null;

                _displayName.Text = OStrings.EntityEditor_NoneProfileName;
                _displayName.HoverFont = null;
                _displayName.HandleMouse = false;
                _reason.Visible = false;
                _reasonIcon.Visible = false;
            }

            // Re-layout is requested when no id exists or the id differs by SocialProfileId's !=
            // operator; repeating the same id skips it.
            if (profileId == null || profileId != _profileId)
                InvalidateLayout();
            _profileId = profileId;
            _entityDisplayName = dataContext.ContactDisplayName;

            // The results list is hidden outside editing, so avatar updates are forwarded only
            // then.
            if (_isEditing)
                _searchResults.AvatarDataChanged(dataContext);
        }

        /// <summary>
        /// The edit link is placed first, right-aligned, because the display name and reason widths
        /// are measured up to its Left edge.
        /// </summary>
        protected override void Layout()
        {
            int padding = HiDpiUtils.ScaleValue(12);

            _editLink.PerformLayout();
            _editLink.Left = Width - _editLink.Width - padding;

            _icon.Left = padding;
            _providerName.Left = _icon.Right + padding;
            // The avatar is placed from MaxWidth, not the label's actual width, so with Width 600
            // it starts after a fixed 200-pixel column however short the provider name is.
            _providerName.MaxWidth = Width / 3;
            _providerName.PerformLayout();

            _avatar.Left = _providerName.Left + _providerName.MaxWidth + padding / 2;
            // Square avatar; at 100% scaling it is 50 - 20 = 30 pixels.
            int imageRes = _originalHeight - HiDpiUtils.ScaleValue(20);
            _avatar.Size = new Size(imageRes, imageRes);
            _displayName.Left = _avatar.Right + padding;
            _displayName.MaxWidth = _editLink.Left - _displayName.Left - HiDpiUtils.ScaleValue(3);
            _displayName.PerformLayout();

            AlignToMidHeight(0, _originalHeight, _icon, _providerName, _avatar, _editLink);

            // The display name is top-aligned with the avatar and the reason bottom-aligned with
            // it, so the two lines stack within the avatar's height.
            _displayName.Top = _avatar.Top;

            if (_reason.Visible)
            {
                _reason.Location = new Point(_displayName.Left, _avatar.Bottom - _reason.Font.Height);
                _reason.MaxWidth = _editLink.Left - _reason.Left - HiDpiUtils.ScaleValue(3);
                _reason.PerformLayout();
                // This overrides the visibility UpdateData set: the icon appears only if the gap
                // between the reason text and the edit link is wider than the icon.
                _reasonIcon.Visible = _editLink.Left - _reason.Right > _reasonIcon.Width;
                if (_reasonIcon.Visible)
                    _reasonIcon.Location = new Point(_reason.Right, _avatar.Bottom - _reasonIcon.Height);
            }

            if (_isEditing)
            {
                int tp = HiDpiUtils.ScaleValue(10);

                // At 100% scaling the search label starts at (10, 60), just below the collapsed
                // band.
                _searchInfo.Location = new Point(tp, _originalHeight + tp);
                _searchInfo.PerformLayout();
                LayoutTextBox();
                // The search icon follows the text box's width, so it sits inside the frame that
                // PaintBackground draws.
                _searchImage.Location = new Point(_searchInfo.Right + HiDpiUtils.ScaleValue(3) + _textBox.Width, _searchInfo.Top + 2);
                _loadingCircleImage.Location = new Point(_searchImage.Right + HiDpiUtils.ScaleValue(10), _originalHeight + tp);

                _searchResults.Location = new Point(0, _searchInfo.Bottom + HiDpiUtils.ScaleValue(9));
                // The results list fills the remaining expanded height, e.g. 190 minus its Top.
                _searchResults.Size = new Size(Width, Height - _searchResults.Top);
            }

            base.Layout();
        }

        /// <summary>
        /// Uses RightDeep and TopDeepScroll instead of Right and Top, since the text box sits in
        /// the hosting Control rather than in this container.
        /// </summary>
        private void LayoutTextBox()
        {
            _textBox.Location = new Point(_searchInfo.RightDeep + HiDpiUtils.ScaleValue(3), _searchInfo.TopDeepScroll);
        }

        private static void AlignToMidHeight(int topOffset, int relativeHeight, params LightComponent[] controls)
        {
            // Integer centring plus one pixel: a 16-pixel control in a 50-pixel band gets Top (50
            // - 16) / 2 + 1 = 18.
            foreach (LightComponent control in controls)
                control.Top = topOffset + (relativeHeight - control.Height) / 2 + 1;
        }

        protected override void PaintBackground(Graphics g, Rectangle clipRectangle)
        {
            base.PaintBackground(g, clipRectangle);

            // Draws a panel under the collapsed band with an upward triangular notch below the
            // provider icon: the triangle is filled with the panel colour, then outlined by one
            // line running from the left edge through the notch to the right edge.
            if (_isEditing)
            {
                int lineTop = TopDeepScroll + _originalHeight;
                Point iconCenter = new Point(_icon.LeftDeep, lineTop);
                Point iconTop = new Point(_icon.LeftDeep + _icon.Width / 2, lineTop - _icon.Width / 2);
                Point iconRight = new Point(_icon.LeftDeep + _icon.Width, lineTop);
                g.FillPolygon(_backBrush, new []
                                          {
                                              iconCenter,
                                              iconTop,
                                              iconRight
                                          });
                g.FillRectangle(_backBrush, LeftDeep, lineTop, Width - 1, _editingHeight - _originalHeight - 1);
                g.DrawLines(Pens.LightGray, new []
                                            {
                                                new Point(LeftDeep, lineTop),
                                                iconCenter,
                                                iconTop,
                                                iconRight,
                                                new Point(LeftDeep + Width, lineTop)
                                            });
                // Bottom border of the expanded panel.
                g.DrawLine(Pens.LightGray, LeftDeep, TopDeepScroll + _editingHeight - 1, LeftDeep + Width - 1, TopDeepScroll + _editingHeight - 1);

                // The text box is repositioned before its frame is drawn so the white box
                // surrounds its current location.
                LayoutTextBox();
                Rectangle textBoxRectangle = new Rectangle(_textBox.Location, _textBox.Size);
                // The frame is widened by the search icon's width and grown by 3 scaled pixels on
                // each side, so the icon appears inside the box.
                textBoxRectangle.Width += _searchImage.Width;
                textBoxRectangle.Inflate(HiDpiUtils.ScaleValue(new Size(3, 3)));
                g.FillRectangle(Brushes.White, textBoxRectangle);
                g.DrawRectangle(Pens.LightGray, textBoxRectangle);
            }
            else
                g.DrawLine(Pens.WhiteSmoke, LeftDeep, TopDeepScroll + _originalHeight, LeftDeep + Width, TopDeepScroll + _originalHeight);
        }

        private void OnDisplayNameClicked(LightComponent arg1, LightMouseEventArgs arg2)
        {
            CommonUtils.OpenUrlSafe(_profileUri);
        }

        /// <summary>
        /// The same link toggles both ways; its label reads Cancel while editing.
        /// </summary>
        private void OnEditLinkClicked(LightComponent control, LightMouseEventArgs e)
        {
            if (_isEditing)
            {
                CloseEditingMode();
                return;
            }

            OpenEditMode();
        }

        private void OpenEditMode()
        {
            // Subscribing here, before Text is set below, lets the search that the assignment
            // starts deliver its results; the handler is removed again in CloseEditingMode and
            // Disposed.
            _searchHandler.SearchResults += OnNewSearchResults;
            // Strips the '&' mnemonic marker from the shared Cancel string.
            _editLink.Text = GStrings.G_Cancel.Replace("&", string.Empty);
            Height = _editingHeight;

            _textBox.Text = _entityDisplayName;
            _textBox.Visible = _searchInfo.Visible = _searchImage.Visible = _searchResults.Visible = _isEditing = true;
            InvalidateLayout();
            // Scrolls so the expanded area, with a 10-pixel margin on each side, comes into view.
            ScrollIntoView(TopDeep + _originalHeight - 10, BottomDeep + 10);
        }

        private void CloseEditingMode()
        {
            _searchHandler.SearchResults -= OnNewSearchResults;
            // Setting null raises TextChanged, which cancels any running search, clears the
            // results and hides the spinner.
            _textBox.Text = null;
            _editLink.Text = OStrings.EntityEditor_Edit;
            Height = _originalHeight;

            _textBox.Visible = _searchInfo.Visible = _searchImage.Visible = _searchResults.Visible = _loadingCircleImage.Visible = _isEditing = false;
            InvalidateLayout();
        }

        /// <summary>
        /// Any value not listed falls to the not-found text.
        /// </summary>
        private string GetTextForConnectionSource(SocialConnectionSource connectionSource)
        {
            switch (connectionSource)
            {
                case SocialConnectionSource.LinkedInFriend:
                case SocialConnectionSource.LinkedInConnection:
                    return OStrings.EntityEditor_CS_ByConnection;
                case SocialConnectionSource.LinkedInFriendsOfFriends:
                    return OStrings.EntityEditor_CS_YourFriend;
                case SocialConnectionSource.LinkedInNameAndCompanySearch:
                case SocialConnectionSource.WindowsLiveNameAndCompanySearch:
                    return OStrings.EntityEditor_CS_ByNameCompany;
                case SocialConnectionSource.LinkedInNameSearch:
                    return OStrings.EntityEditor_CS_ByName;
                case SocialConnectionSource.WindowsLiveProfileId:
                    return OStrings.EntityEditor_CS_ByUserName;
                case SocialConnectionSource.LinkedInEmailAddressSearch:
                    return OStrings.EntityEditor_CS_ByEmail;
                case SocialConnectionSource.ThisIsUs:
                    return OStrings.EntityEditor_CS_ThisIsYou;
                case SocialConnectionSource.YourChoice:
                    return OStrings.EntityEditor_CS_YourChoice;
                default:
                    return OStrings.EntityEditor_CS_NotFound;
            }
        }

        private void OnSearchTextChange(object sender, EventArgs e)
        {
            // Each non-empty text starts a new search and clears the list while the spinner shows;
            // empty text cancels instead.
            if (!_textBox.Text.IsNullOrEmpty())
            {
                _searchHandler.SearchProfiles(_textBox.Text);
                _searchResults.UpdateData(null, _profileId);
                _loadingCircleImage.Visible = true;
                return;
            }

            _searchHandler.CancelSearch();
            _searchResults.UpdateData(null, _profileId);
            _loadingCircleImage.Visible = false;
        }

        private void OnNewSearchResults(SocialProfile[] results)
        {
            _searchResults.UpdateData(results, _profileId);
            _loadingCircleImage.Visible = false;
        }

        /// <summary>
        /// A null profile means the user picked none, which is linked as an empty id marked
        /// YourChoice and stamped with the current time as text.
        /// </summary>
        private void OnProfileClicked(SocialProfile profile)
        {
            SocialProfileId profileId;
            if (profile != null)
                profileId = profile.Id;
            else
                profileId = SocialProfileId.GetEmpty(_providerId, SocialConnectionSource.YourChoice, DateTime.Now.ToString());

            try
            {
                // The first attempt uses Fail resolution, which throws
                // SocialProfileAlreadyLinked when another contact already owns the profile.
                OutlookContext.Context.SocialManager.LinkProfile(_explorerId, profileId, LinkProfileConflictResolution.Fail);
                CloseEditingMode();
            }
            catch (SocialProfileAlreadyLinked e)
            {
                // For the empty choice a conflict ends here, and editing stays open.
                if (profile != null)
                {
                    EntitySummary entity = OutlookContext.Context.SocialManager.GetSummary(e.EntityId);
                    using (EntityMergeDialog missing = new EntityMergeDialog(_explorerId, entity))
                    {
                        DialogResult dr = missing.ShowDialog();
                        // Yes merges the two contacts and No forces the link; any other result
                        // leaves the link unchanged and editing open.
                        if (dr == DialogResult.Yes || dr == DialogResult.No)
                        {
                            OutlookContext.Context.SocialManager.LinkProfile(_explorerId, profileId, dr == DialogResult.Yes ? LinkProfileConflictResolution.MergeEntities :
                                                                                                                              LinkProfileConflictResolution.ForceLink);
                            CloseEditingMode();
                        }
                    }
                }
            }
        }

        protected override void Disposed()
        {
            base.Disposed();
            // The brush and text box are created here and owned by this row; the unsubscribe
            // covers disposal while editing is still open.
            _backBrush.Dispose();
            _textBox.Dispose();
            _searchHandler.SearchResults -= OnNewSearchResults;
        }
    }
}
