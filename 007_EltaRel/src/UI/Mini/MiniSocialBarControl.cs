/*
 * Builds and drives a compact social bar drawn inside an Outlook explorer region. The contact's
 * avatar, name, title and email sit on the left, a row of profile icons in the middle, and a logo,
 * a switch-to-full link and an account alert on the right. Every piece is a lightweight component
 * drawn onto the one region, so the constructor creates them all, hooks the region's Paint,
 * Layout, VisibleChanged and Disposed events, and subscribes to the window's social data context
 * and to global branding, search, provider and account events. Each data handler copies values
 * into labels and images, then calls PerformLayout and Invalidate, so OnLayout repositions
 * everything and OnPaint draws the band, borders and separators. OnLayout also hides icons that
 * would run into the logo or the switch link, and OnDisposed removes every subscription again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using CommonUI;
using CommonUI.LightUi;
using CommonUI.Properties;
using SolvaTra.Common.Config;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects.Social;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.CustomRegions;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Events.Automation;
using SolvaTra.Outlook.Common.Events.Search;
using SolvaTra.Outlook.Common.Social;
using SolvaTra.Outlook.Common.Strings;
using EltaRel.Properties;
using Office.Common.ContextEvents;

namespace EltaRel.UI.Mini
{
    /// <summary>
    /// Owns no window of its own: it is a helper attached to a region control and lives as long as
    /// that region, cleaning up from the region's Disposed event.
    /// </summary>
    public sealed class MiniSocialBarControl
    {
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private readonly ExplorerCustomRegionControlBase _region;
        private readonly SocialBarDataContext _dataContext;

        private readonly LightImageDefault _avatarImage;
        /// <summary>
        /// One Minevio icon per provider id, created lazily by GetMinevioImage and never removed;
        /// OnLayout places the visible ones in dictionary order after the default icon.
        /// </summary>
        private readonly Dictionary<string, LightImage> _minevioProfileImages;
        /// <summary>
        /// Not readonly because OnServiceProviderChanged replaces it when the default provider id
        /// changes; the old icon stays in the dictionary.
        /// </summary>
        private LightImage _defaultMinevioProfileImage;
        private readonly LightImage _linkinProfileImage;
        private readonly LightImage _facebookProfileImage;
        private readonly LightImage _twitterProfileImage;
        private readonly LightImage _mailImage;

        private readonly LightImage _logoImage;
        private readonly LightImage _switchToFullImage;
        private readonly LightLabel _switchToFullLabel;

        private readonly LightLabel _contactNameLabel;
        private readonly LightLabel _contactTitleLabel;
        private readonly LightImage _editImage;
        private readonly LightLabel _editLink;
        private readonly LightLabel _contactEmailLabel;
        private readonly LightLabel _moreContactsLabel;
        private readonly LightLabel _accountAlertLabel;

        /// <summary>
        /// Fixed once from the machine setting, while the Facebook and Twitter flags below can
        /// change later when accounts are added or removed.
        /// </summary>
        private readonly bool _linkinEnabled;
        private bool _facebookEnabled;
        private bool _twitterEnabled;

        /// <summary>
        /// Mirrors the data context's not-found flag; OnSocialDataCleared resets it.
        /// </summary>
        private bool _isUserNotFound;

        /// <summary>
        /// Half the region height, taken after DPI scaling; it splits the colored top band from the
        /// lower line of labels, and OnLayout and OnPaint both use it.
        /// </summary>
        private readonly int _topLineHeight;
        private SolidBrush _topRectangleBrush;
        /// <summary>
        /// Stays null except under the 2003 host; OnPaint draws the outer border only when it is
        /// set.
        /// </summary>
        private readonly Pen _borderPen;

        public MiniSocialBarControl(ExplorerCustomRegionControlBase region)
        {
            ArgChecker.AssertArgNotNull(region, "region");

            _region = region;
            // The 70-pixel height is the unscaled design height; the next call scales it for the
            // current DPI, so _topLineHeight below uses the scaled value.
            _region.MinimumSize = new Size(350, 70);
            _region.ClientSize = new Size(844, 70);

            HiDpiUtils.ScaleHeight(_region);

            _region.BackColor = Color.White;
            // All child components are painted and positioned through these region events rather
            // than as real child controls.
            _region.Paint += OnPaint;
            _region.Layout += OnLayout;
            _region.Disposed += OnDisposed;
            _region.VisibleChanged += OnVisibleChanged;

            // For example, a region scaled to 70 pixels gives a 35-pixel top band.
            _topLineHeight = _region.Height / 2;
            _topRectangleBrush = new SolidBrush(SolvaTraContext.Context.BrandingManager.BackColor);

            _minevioProfileImages = new Dictionary<string, LightImage>();

            if (SolvaTraContext.Is2003())
            {
                _borderPen = new Pen(Color.FromArgb(0, 45, 150));
            }

            // Padding of 3 leaves a white margin inside the light gray frame that OnPaint draws
            // around the avatar.
            _avatarImage = new LightImageDefault(_region, CommonUI.Properties.CachedResources.AvatarDefault) { SizeMode = LightImageSizeMode.ZoomEach, Padding = new Padding(3), BackColor = Color.White };
            // The click only matters while HandleMouse is true, which OnAvatarDataChanged sets
            // when the contact has more than one avatar.
            _avatarImage.Click += OnAvatarImageClick;

            // The default provider image is created here, so it is always the first entry in
            // _minevioProfileImages.
            string defualtProviderId = GetDefualtProviderId();
            _defaultMinevioProfileImage = GetMinevioImage(defualtProviderId);
            _defaultMinevioProfileImage.Visible = true;
            
            // LinkedIn and mail start disabled and are enabled only once profile or contact data
            // arrives.
            _linkinProfileImage = new LightImage(_region, SocialImages.Linkin) { SizeMode = LightImageSizeMode.CenterImage, Enabled = false };
            _linkinProfileImage.Click += OnLinkinProfileImageClick;

            _facebookProfileImage = new LightImage(_region, SocialImages.Facebook) { SizeMode = LightImageSizeMode.CenterImage };
            _facebookProfileImage.Click += OnFacebookProfileImageClick;

            _twitterProfileImage = new LightImage(_region, SocialImages.Twitter) { SizeMode = LightImageSizeMode.CenterImage };
            _twitterProfileImage.Click += OnTwitterProfileImageClick;

            _mailImage = new LightImage(_region, SocialImages.Mail) { SizeMode = LightImageSizeMode.CenterImage, Enabled = false };
            _mailImage.Click += OnMailImageClick;

            _switchToFullImage = new LightImage(_region, Properties.CachedResources.ArrowRight2);
            _switchToFullImage.Click += SwitchToFullLabelOnClick;

            _switchToFullLabel = new LightLabel(_region, OStrings.O_SocialBar_Mini_Maximize_Label, RenderUtils.Segoe9, Color.DimGray);
            _switchToFullLabel.Click += SwitchToFullLabelOnClick;

            // Name, title and email start empty; the data handlers fill them, and OnLayout
            // overwrites these MaxWidth values on every layout pass.
            _contactNameLabel = new LightLabel(_region, null, RenderUtils.Segoe11, Color.LightGray, false) { MaxWidth = 200 };

            _moreContactsLabel = new LightLabel(_region, null, RenderUtils.Segoe8Underline, RenderUtils.LightBlueColor);
            _moreContactsLabel.Click += OnMoreContactsLabelClick;

            _contactTitleLabel = new LightLabel(_region, null, RenderUtils.Segoe8, Color.DimGray, false) { MaxWidth = 250 };

            _contactEmailLabel = new LightLabel(_region, null, RenderUtils.Segoe8, RenderUtils.LinkBlueColor) { MaxWidth = 250 };
            _contactEmailLabel.Click += OnEmailLabelClick;

            _editImage = new LightImage(_region, Properties.CachedResources.PencilGrey);
            _editImage.Click += OnEditClicked;

            _editLink = new LightLabel(_region, OStrings.O_SocialBar_Edit, RenderUtils.Segoe8, OutlookUiUtils.EditColor) { HoverFont = RenderUtils.Segoe8Underline };
            _editLink.Click += OnEditClicked;

            // Line breaks in the message are flattened to spaces so it fits on the single lower
            // line; the tooltip shows the full text when it is trimmed.
            _accountAlertLabel = new LightLabel(_region, OStrings.O_SocialBar_NotConnectedToMinevioMessage.Replace(Environment.NewLine, " "), RenderUtils.Segoe9, Color.White) { ShowTooltipOnTrimmedText = true, BackColor = OutlookUiUtils.RedBackColor, Padding = new Padding(3) };
            _accountAlertLabel.Click += OnAccountAlertLabelClick;

            _accountAlertLabel.Visible = false;

            // Passed false like the name and title labels; its size is capped so a large branding
            // logo cannot push into the icon row.
            _logoImage = new LightImage(_region, SolvaTraContext.Context.BrandingManager.LogoImage, false) { MaxSize = HiDpiUtils.ScaleValue(new Size(60, 30)) };

            _linkinProfileImage.TooltipText = OStrings.O_SocialBar_Mini_LinkedInProfile_ToolTip;
            _linkinProfileImage.TooltipDisabledText = OStrings.O_SocialBar_Mini_LinkedInProfile_Disabled_ToolTip;
            _facebookProfileImage.TooltipText = OStrings.O_SocialBar_Mini_FacebookProfile_ToolTip;
            _facebookProfileImage.TooltipDisabledText = OStrings.O_SocialBar_Mini_FacebookProfile_Disabled_ToolTip;
            _twitterProfileImage.TooltipText = OStrings.O_SocialBar_Mini_TwitterProfile_ToolTip;
            _twitterProfileImage.TooltipDisabledText = OStrings.O_SocialBar_Mini_TwitterProfile_Disabled_ToolTip;
            _mailImage.TooltipText = OStrings.O_SocialBar_Mini_Mail_ToolTip;
            _switchToFullImage.TooltipText = OStrings.O_SocialBar_Mini_Maximize_ToolTip;
            _switchToFullLabel.TooltipText = OStrings.O_SocialBar_Mini_Maximize_ToolTip;

            // The data context is per explorer window, looked up by the region's window handle, so
            // several bars in different windows do not share state.
            _dataContext = OutlookContext.Context.SocialManager.GetDataContext(_region.WindowHandle);
            _dataContext.SocialDataCleared += OnSocialDataCleared;
            _dataContext.ProfilesDataChanged += OnProfilesDataChanged;
            _dataContext.AvatarDataChanged += OnAvatarDataChanged;
            _dataContext.ParticipantsChanged += OnParticipantsChanged;
            _dataContext.ProvidersDataChanged += OnProviderDataChanged;

            // The assignment sets the readonly flag and the icon's visibility at once.
            _linkinProfileImage.Visible = _linkinEnabled = !ConfigManager.IsSettingTrue(MachineSetting.LinkinDoNotActivateLinkin);

            var socialAccountsEnabled = OutlookUiUtils.CheckPublicSocialAccountsActivated();

            // In the tuple returned by CheckPublicSocialAccountsActivated, Item2 is used for
            // Facebook and Item1 for Twitter, matching OnPublicAccountEnableChanged.
            _facebookProfileImage.Visible = _facebookEnabled = !ConfigManager.IsSettingTrue(MachineSetting.FacebookDoNotActivateFacebook) && socialAccountsEnabled.Item2;
            _twitterProfileImage.Visible = _twitterEnabled = !ConfigManager.IsSettingTrue(MachineSetting.TwitterDoNotActivateTwitter) && socialAccountsEnabled.Item1;
            // A null capability counts as disabled.
            _mailImage.Visible = OutlookContext.Context.Capabilities.SuperSearchEnabled ?? false;

            SolvaTraContext.Context.GetEventHolder<SuperSearchEnableChangedEventArgs>().Event += OnSuperSearchEnableChangedEvent;
            SolvaTraContext.Context.GetEventHolder<BrandingChangedEventArgs>().Event += OnBrandingChangedEvent;
            // These are static events, so this instance stays referenced until OnDisposed removes
            // the handlers.
            AccountsConfigManager.DetectedAccountAdded += OnAccountAdded;
            AccountsConfigManager.DetectedAccountDeleted += OnAccountRemoved;

            SolvaTraContext.Context.GetEventHolder<MinevioProvidersChangedEventArgs>().Event += OnServiceProviderChanged;
            SolvaTraContext.Context.GetEventHolder<AutomationOpenSocialDropDownEventArgs>().Event += OnAutomationOpenSocialDropDown;
            // Runs the provider check once at start so the alert label and default image reflect
            // the current state. It must come after _accountAlertLabel and
            // _defaultMinevioProfileImage exist.
            OnServiceProviderChanged(null, null);
        }

        /// <summary>
        /// Picks the first enabled Minevio account with priority 0 and returns its unique id, or
        /// String.Empty when there is none.
        /// </summary>
        private static string GetDefualtProviderId()
        {
            var acct = AccountsConfigManager.GetAccounts().OfType<MinevioAccountSettings>().FirstOrDefault(settings => settings.Enabled && settings.Priority == 0);

            if (acct == null)
            {
                return String.Empty;
            }

            return acct.UniqueId;
        }

        /// <summary>
        /// Wraps the string overload and stores the profile in Tag so OnMinevioProfileImageClick
        /// knows which profile to open; a later call for the same provider overwrites the Tag.
        /// </summary>
        private LightImage GetMinevioImage(SocialProfile minevioProfile)
        {
            var providerId = minevioProfile.Id.ProviderId;
            var image = GetMinevioImage(providerId);

            image.Tag = minevioProfile;

            return image;
        }

        /// <summary>
        /// Returns the cached icon for the provider or creates it hidden and disabled;
        /// UpdateButtonsState or OnSocialDataCleared make it visible later.
        /// </summary>
        private LightImage GetMinevioImage(string providerId)
        {
            LightImage image;
            if (!_minevioProfileImages.TryGetValue(providerId, out image))
            {
                image = new LightImage(_region, SocialImages.Minevio)
                            {
                                SizeMode = LightImageSizeMode.CenterImage,
                                Enabled = false,
                                Visible = false
                            };

                image.Click += OnMinevioProfileImageClick;

                // When the providers manager or the provider is missing, the tooltip gets no
                // suffix; OnServiceProviderChanged refreshes these suffixes later for every cached
                // icon.
                string profileTooltipSuffix = String.Empty;
                if (SolvaTraContext.Context.ProvidersManager != null)
                {
                    var provider = SolvaTraContext.Context.ProvidersManager.GetProviderById(providerId);

                    if (provider != null)
                    {
                        var suffix = provider.InstanceName;
                        profileTooltipSuffix = Environment.NewLine + suffix;
                    }
                }

                image.TooltipText = OStrings.O_SocialBar_Mini_MinevioProfile_ToolTip + profileTooltipSuffix;
                image.TooltipDisabledText = OStrings.O_SocialBar_Mini_MinevioProfile_Disabled_ToolTip + profileTooltipSuffix;

                _minevioProfileImages[providerId] = image;
            }

            return image;
        }

        /// <summary>
        /// Like the other data handlers, it does nothing while the region is hidden;
        /// OnVisibleChanged replays all events when the region is shown again.
        /// </summary>
        private void OnParticipantsChanged()
        {
            if (_region.Visible)
            {
                // The first participant is the shown contact, so with 4 participants the label is
                // shown and formatted with 3.
                _moreContactsLabel.Visible = _dataContext.Participants.Count > 1;
                if (_moreContactsLabel.Visible)
                {
                    _moreContactsLabel.Text = String.Format(OStrings.O_SocialBar_Mini_MoreContacts_Label, _dataContext.Participants.Count - 1);
                }

                _contactNameLabel.Text = _dataContext.ContactDisplayName;
                _contactEmailLabel.Text = _dataContext.ContactEmail;
                // Mail search, edit icon and edit link all need a resolved contact.
                _mailImage.Enabled = _dataContext.Contact != null;
                _editImage.Visible = _editLink.Visible = _dataContext.Contact != null;

                _region.PerformLayout();
                _region.Invalidate();
            }
        }

        /// <summary>
        /// Runs even while hidden and only acts when the user is not found; otherwise the title is
        /// left for OnProfilesDataChanged to set.
        /// </summary>
        private void OnProviderDataChanged()
        {
            _isUserNotFound = _dataContext.IsUserNotFound;
            if (_isUserNotFound)
            {
                _contactTitleLabel.Text = OStrings.O_SocialBar_Full_ContactDataControl_NotFound_Label;

                _region.PerformLayout();
                _region.Invalidate();
            }
         }

        /// <summary>
        /// Resets the bar to its empty state: no avatar image, no title, every Minevio icon hidden
        /// and disabled except that the default icon stays visible as a disabled placeholder.
        /// </summary>
        private void OnSocialDataCleared()
        {
            if (_region.Visible)
            {
                _avatarImage.SetPrimaryImage(null);
                _avatarImage.HandleMouse = false;
                _contactNameLabel.Text = _dataContext.ContactDisplayName;
                _contactTitleLabel.Text = null;
                _isUserNotFound = false;
                // This loop also hides the default icon; the next line shows it again.
                foreach (var image in _minevioProfileImages.Values)
                {
                    image.Enabled = false;
                    image.Visible = false;
                }
                _defaultMinevioProfileImage.Visible = true;
                _linkinProfileImage.Enabled = _twitterProfileImage.Enabled = _facebookProfileImage.Enabled = false;

                _region.PerformLayout();
                _region.Invalidate();
            }
        }

        private void OnProfilesDataChanged()
        {
            if (_region.Visible)
            {
                _contactNameLabel.Text = _dataContext.ContactDisplayName;
                _contactTitleLabel.Text = _dataContext.ContactTitle;

                // Must run before PerformLayout, since OnLayout only places Minevio icons that are
                // visible.
                UpdateButtonsState();

                _region.PerformLayout();
                _region.Invalidate();
            }
        }

        private void OnAvatarDataChanged()
        {
            if (_region.Visible)
            {
                _avatarImage.HandleMouse = _dataContext.HasMultiAvatar;
                _avatarImage.SetPrimaryImage(_dataContext.UserAvatarUrl);

                _region.PerformLayout();
                _region.Invalidate();
            }
        }

        /// <summary>
        /// Shows at most three Minevio profiles. The first two are always shown; the third only
        /// when the default icon is enabled. For profiles A, B, C, count is 0 for A and 1 for B, so
        /// both pass; for C it is 2, so C is shown only if an earlier pass enabled the default
        /// icon, for example when A's provider is the default provider and GetMinevioImage returned
        /// the default icon.
        /// </summary>
        private void UpdateButtonsState()
        {
            int count = 0;
            foreach (var profile in _dataContext.MinevioProfiles.Take(3))
            {
                if (count++ < 2 || _defaultMinevioProfileImage.Enabled)
                {
                    var minevioImage = GetMinevioImage(profile);
                    minevioImage.Enabled = true;
                    minevioImage.Visible = true;
                }
            }

            // A profile without a profile URI leaves its icon disabled, which shows the disabled
            // tooltip instead of opening anything.
            _linkinProfileImage.Enabled = _dataContext.LinkinProfile != null && _dataContext.LinkinProfile.ProfileUri != null;
            _facebookProfileImage.Enabled = _dataContext.FacebookProfile != null && _dataContext.FacebookProfile.ProfileUri != null;
            _twitterProfileImage.Enabled = _dataContext.TwitterProfile != null && _dataContext.TwitterProfile.ProfileUri != null;
        }

        private void OnAvatarImageClick(LightComponent lightControl, LightMouseEventArgs lightMouseEventArgs)
        {
            _dataContext.SwitchAvatar();
        }

        private void OnMoreContactsLabelClick(LightComponent lightControl, LightMouseEventArgs lightMouseEventArgs)
        {
            // Opens the contacts dropdown just under the label, 3 pixels below its bottom edge.
            OutlookUiUtils.ShowContactsDropdown(_region, _region.WindowHandle, _dataContext, _moreContactsLabel.Location.X, _moreContactsLabel.Location.Y + _moreContactsLabel.Height + 3);
        }

        /// <summary>
        /// Automation requests reach every bar, so only the bar of the matching explorer window
        /// that is currently shown reacts.
        /// </summary>
        private void OnAutomationOpenSocialDropDown(object sender, AutomationOpenSocialDropDownEventArgs e)
        {
            if (e.SenderExplorerId == _region.WindowHandle && _region.Visible)
            {
                // The null mouse arguments are not read by OnMoreContactsLabelClick.
                OnMoreContactsLabelClick(_moreContactsLabel, null);
            }
        }

        private void OnEditClicked(LightComponent control, LightMouseEventArgs e)
        {
             // The editor is modal and is disposed when the dialog closes.
             using (var editor = new Entity.EntityEditor(_dataContext))
             {
                 editor.ShowDialog();
             }
        }

        private void OnMinevioProfileImageClick(LightComponent control, LightMouseEventArgs e)
        {
            // The default icon gets a Tag only once a profile for its provider passes through
            // UpdateButtonsState; before that the cast yields null and nothing opens.
            OpenContactProfile(control.Tag as SocialProfile);
        }

        private void OnLinkinProfileImageClick(LightComponent control, LightMouseEventArgs e)
        {
            OpenContactProfile(_dataContext.LinkinProfile);
        }

        private void OnFacebookProfileImageClick(LightComponent control, LightMouseEventArgs e)
        {
            OpenContactProfile(_dataContext.FacebookProfile);
        }

        private void OnTwitterProfileImageClick(LightComponent control, LightMouseEventArgs e)
        {
            OpenContactProfile(_dataContext.TwitterProfile);
        }

        /// <summary>
        /// Silently ignores a missing profile, so clicks on icons without data do nothing.
        /// </summary>
        private static void OpenContactProfile(SocialProfile profile)
        {
            if (profile != null)
            {
                CommonUtils.OpenUrlSafe(profile.ProfileUri);
            }
        }

        private void OnMailImageClick(LightComponent control, LightMouseEventArgs e)
        {
            if (_dataContext.Contact != null)
            {
                // Searches by the contact's display name, falling back to the email when the name
                // is null.
                SolvaTraContext.Context.Invoke(this,
                    new InvokeSearchEventArgs(_region.WindowHandle, _dataContext.Contact.DisplayName ?? _dataContext.Contact.Email));
            }
        }

        private void SwitchToFullLabelOnClick(LightComponent control, LightMouseEventArgs e)
        {
            SolvaTraContext.Context.Invoke(this, new ToggleSocialBarEventArgs(_region.WindowHandle));
        }

        private void OnEmailLabelClick(LightComponent control, LightMouseEventArgs e)
        {
            try
            {
                // Only a single left click with a non-empty email opens a new mail.
                if (e.Button == MouseButtons.Left && e.Clicks == 1 && !_dataContext.ContactEmail.IsNullOrEmpty())
                {
                    SolvaTraContext.Context.Invoke(this, new OpenNewMailEventArgs(_dataContext.ContactEmail, null, null));
                }
            }
            catch (Exception ex)
            {
                // Failures are logged with the email address and not rethrown, so a failed mail
                // window does not break the UI event loop.
                _log.ErrorFormatEx("Failed creating new mail to '{0}'.", ex, _dataContext.ContactEmail);
            }
        }

        private void OnAccountAlertLabelClick(LightComponent control, LightMouseEventArgs e)
        {
            SolvaTraContext.Context.Invoke(this, new ManageServiceProvidersEventArgs(null));
        }

        /// <summary>
        /// Draws the colored top band, then frames and separators around components whose positions
        /// OnLayout computed.
        /// </summary>
        private void OnPaint(object sender, PaintEventArgs e)
        {
            e.Graphics.FillRectangle(_topRectangleBrush, 0, 0, _region.Width, _topLineHeight);

            if (_borderPen != null)
            {
                // The height of region height plus one puts the bottom edge outside the client
                // area, so only the top, left and right borders are visible.
                var rectangle = new Rectangle(0, 0, _region.Width - 1, _region.Height + 1);
                e.Graphics.DrawRectangle(_borderPen, rectangle);
            }

            if (_accountAlertLabel.Visible)
            {
                // Draws a frame 4 pixels outside the alert label on every side.
                e.Graphics.DrawRectangle(RenderUtils.BorderPen, _accountAlertLabel.LeftDeep - 4,
                    _accountAlertLabel.TopDeepScroll - 4, _accountAlertLabel.Width + 7, _accountAlertLabel.Height + 7);
            }

            if (!_contactTitleLabel.Text.IsNullOrEmpty())
            {
                // The separator sits halfway between the title's right edge and the edit icon,
                // moved 2 pixels left; with the title ending at 200 and the icon at 210 it is
                // drawn at x = 203.
                int sepX = _contactTitleLabel.Right + (_editImage.Left - _contactTitleLabel.Right) / 2 - 2;
                e.Graphics.DrawLine(Pens.Gray, sepX, _editImage.Top, sepX, _editImage.Bottom);
            }

            e.Graphics.DrawRectangle(
                Pens.LightGray,
                _avatarImage.LeftDeep - 1,
                _avatarImage.TopDeep - 1,
                _avatarImage.Width + 1,
                _avatarImage.Height + 1);
        }

        /// <summary>
        /// Positions every component from the region size. For the DPI-scaled values this example
        /// assumes ScaleValue returns its input. A 70-pixel region gives a 60-pixel avatar at (6,
        /// 6) and a 35-pixel top band, and icons 35 - 10 = 25 pixels square. The icon row starts at
        /// the centered x or just right of the more-contacts label, whichever is larger. Icons are
        /// 25 + 3 apart, with an extra 25-pixel gap before the LinkedIn, Facebook and Twitter group
        /// and another before mail.
        /// </summary>
        private void OnLayout(object sender, LayoutEventArgs e)
        {
            _avatarImage.Location = new Point(HiDpiUtils.ScaleValue(6), HiDpiUtils.ScaleValue(6));
            _avatarImage.Size = new Size(_region.Height - HiDpiUtils.ScaleValue(10), _region.Height - HiDpiUtils.ScaleValue(10));

            // The name width is at least 160 and otherwise shrinks with the space left of the
            // centered icon row; title and email may be 50 pixels wider.
            _contactNameLabel.MaxWidth = Math.Max(HiDpiUtils.ScaleValue(160),
                _region.Width / 2 - _avatarImage.Right - _region.Height - _moreContactsLabel.Width - HiDpiUtils.ScaleValue(5));
            _contactTitleLabel.MaxWidth = _contactNameLabel.MaxWidth + HiDpiUtils.ScaleValue(50);
            _contactEmailLabel.MaxWidth = _contactNameLabel.MaxWidth + HiDpiUtils.ScaleValue(50);

            _logoImage.Location = new Point(_region.Width - _logoImage.Size.Width - 2, 2);
            _contactNameLabel.Location = new Point(_avatarImage.Right + 3, _avatarImage.Top + 3);
            // Each label lays itself out right after being placed so its Right and Width are
            // current for the components placed next to it.
            _contactNameLabel.PerformLayout();
            _moreContactsLabel.Location = new Point(_contactNameLabel.Right + 3, _contactNameLabel.Top + 3);
            _moreContactsLabel.PerformLayout();
            _contactEmailLabel.Location = new Point(_avatarImage.Right + 3, _topLineHeight);
            _contactEmailLabel.PerformLayout();

            _contactTitleLabel.Location = new Point(_avatarImage.Right + 3, _avatarImage.Bottom - _contactTitleLabel.Font.Height - 1);
            _contactTitleLabel.PerformLayout();
            // The edit icon and link depend on the title width, so they must be placed after the
            // title label has laid out.
            _editImage.Location = new Point(_contactTitleLabel.Right + HiDpiUtils.ScaleValue(8), _avatarImage.Bottom - _editImage.Height - 1);
            _editLink.Location = new Point(_editImage.Right + 1, _avatarImage.Bottom - _editLink.Font.Height);

            int offsetX = HiDpiUtils.ScaleValue(3);
            int offsetY = HiDpiUtils.ScaleValue(5);
            
            int height = _topLineHeight - HiDpiUtils.ScaleValue(10);

            // For an 844-pixel region the row starts at (844 - 25) / 2 = 409, unless the
            // more-contacts label ends beyond 404.
            int left = (_region.Width - height) / 2;
            left = Math.Max(left, _moreContactsLabel.Right + HiDpiUtils.ScaleValue(5));

            var rect = new Size(height, height);

            _defaultMinevioProfileImage.Size = _linkinProfileImage.Size = _mailImage.Size = _facebookProfileImage.Size = _twitterProfileImage.Size = rect;

            // The default icon always takes the first slot even when hidden, so the other Minevio
            // icons start one slot later, at 437 in the example.
            _defaultMinevioProfileImage.Location = new Point(left, offsetY);
            left += height + offsetX;

            foreach (var minevioImage in _minevioProfileImages.Values)
            {
                // Hidden Minevio icons get no slot, so the visible ones pack together with no
                // gaps.
                if (minevioImage != _defaultMinevioProfileImage && minevioImage.Visible)
                {
                    minevioImage.Size = rect;
                    minevioImage.Location = new Point(left, offsetY);
                    left += height + offsetX;
                }
            }

            // Adds a one-icon gap between the Minevio icons and the other networks.
            left += height;
            if (_linkinEnabled)
            {
                _linkinProfileImage.Location = new Point(left, offsetY);
                left += height + offsetX;
            }

            if (_facebookEnabled)
            {
                _facebookProfileImage.Location = new Point(left, offsetY);
                left += height + offsetX;
            }

            if (_twitterEnabled)
            {
                _twitterProfileImage.Location = new Point(left, offsetY);
                left += height + offsetX;
            }

            // Adds a one-icon gap before the mail icon.
            left += height;
            _mailImage.Location = new Point(left, offsetY);
            
            _switchToFullImage.Location = new Point(_region.Width - _switchToFullImage.Width - HiDpiUtils.ScaleValue(3), _topLineHeight + HiDpiUtils.ScaleValue(6));
            _switchToFullLabel.Location = new Point(_switchToFullImage.Left - _switchToFullLabel.Width, _topLineHeight + HiDpiUtils.ScaleValue(1));

            // The alert may use the space between the rightmost of the email and edit link and the
            // switch arrow, less a 10-pixel margin.
            _accountAlertLabel.MaxWidth = _switchToFullImage.Left - Math.Max(_contactEmailLabel.Right, _editLink.Right) - HiDpiUtils.ScaleValue(10);
            _accountAlertLabel.PerformLayout();
            
            var possibleXPositions = new[] { _switchToFullLabel.Left - _accountAlertLabel.Width - HiDpiUtils.ScaleValue(5), _contactEmailLabel.Right + HiDpiUtils.ScaleValue(5), _editLink.Right + HiDpiUtils.ScaleValue(5) };
            // Takes the rightmost of three positions: right-aligned against the switch label, or 5
            // pixels right of the email, or 5 pixels right of the edit link, so the alert never
            // overlaps the contact text.
            _accountAlertLabel.Location = new Point(possibleXPositions.Max(), _topLineHeight + HiDpiUtils.ScaleValue(5));
            
            // Hides any visible Minevio icon whose right edge reaches the logo or the switch
            // label. This writes Visible, so an icon hidden here stays out of the next layout pass
            // until a data handler shows it again.
            foreach (var minevioImage in _minevioProfileImages.Values)
            {
                if (minevioImage.Visible)
                {
                    minevioImage.Visible = minevioImage.Right < _logoImage.Left && minevioImage.Right < _switchToFullLabel.Left;
                }
            }

            // Unlike Minevio icons, these are recomputed from their enabled flags each pass, so
            // they come back once there is room.
            _linkinProfileImage.Visible = _linkinEnabled && _linkinProfileImage.Right < _logoImage.Left && _linkinProfileImage.Right < _switchToFullLabel.Left;
            _facebookProfileImage.Visible = _facebookEnabled && _facebookProfileImage.Right < _logoImage.Left && _facebookProfileImage.Right < _switchToFullLabel.Left;
            _twitterProfileImage.Visible = _twitterEnabled && _twitterProfileImage.Right < _logoImage.Left && _twitterProfileImage.Right < _switchToFullLabel.Left;
            _mailImage.Visible = (OutlookContext.Context.Capabilities.SuperSearchEnabled ?? false) && _mailImage.Right < _logoImage.Left && _mailImage.Right < _switchToFullLabel.Left;

            // When the alert is shown, the switch label hides if it would overlap the alert; the
            // arrow image stays.
            if (_accountAlertLabel.Visible)
            {
                _switchToFullLabel.Visible = (_switchToFullLabel.Left > _accountAlertLabel.Right + HiDpiUtils.ScaleValue(1));
            }
        }

        /// <summary>
        /// The data handlers skip work while the region is hidden, so showing it asks the data
        /// context to raise all contact events again and bring the labels up to date.
        /// </summary>
        private void OnVisibleChanged(object sender, EventArgs e)
        {
            if (_region.Visible)
            {
                _dataContext.RaiseAllContactEvents();
            }
            else
            {
                // Hiding clears the avatar and texts so stale contact data is not shown briefly
                // before the replayed events arrive.
                _avatarImage.HandleMouse = false;
                _avatarImage.SetPrimaryImage(null);

                _contactNameLabel.Text = string.Empty;
                _contactTitleLabel.Text = string.Empty;
                _contactEmailLabel.Text = string.Empty;
            }
        }

        /// <summary>
        /// Only this event and OnLayout change the mail icon's visibility after construction, and
        /// OnLayout can still hide it for lack of room.
        /// </summary>
        private void OnSuperSearchEnableChangedEvent(object sender, SuperSearchEnableChangedEventArgs args)
        {
            _mailImage.Visible = args.Enabled;
            _region.PerformLayout();
            _region.Invalidate();
        }

        private void OnBrandingChangedEvent(object sender, BrandingChangedEventArgs e)
        {
            // Reassigning the same resource makes each Minevio icon reload its image after the
            // branding changed.
            foreach (var kvp in _minevioProfileImages)
            {
                kvp.Value.ImagePart = SocialImages.Minevio;
            }

            // The old brush is disposed before the band color is replaced so it does not leak;
            // OnPaint picks up the new brush on the Invalidate below.
            _topRectangleBrush.SafeDispose(false);
            _topRectangleBrush = new SolidBrush(SolvaTraContext.Context.BrandingManager.BackColor);

            _logoImage.Image = SolvaTraContext.Context.BrandingManager.LogoImage;
            _logoImage.PerformLayout();

            _region.PerformLayout();
            _region.Invalidate();
        }

        /// <summary>
        /// Only Facebook and Twitter accounts affect the bar; other account types are ignored.
        /// </summary>
        private void OnAccountRemoved(object sender, AccountSettingDeletedEventArgs e)
        {
            if (e.Account.AccountType == AccountType.Facebook || e.Account.AccountType == AccountType.Twitter)
            {
                OnPublicAccountEnableChanged();
            }
        }

        private void OnAccountAdded(object sender, AccountSettingAddedEventArgs e)
        {
            if (e.Account.AccountType == AccountType.Facebook || e.Account.AccountType == AccountType.Twitter)
            {
                OnPublicAccountEnableChanged();
            }
        }

        /// <summary>
        /// Relayouts only when a flag really changed; if both flags change, layout and invalidate
        /// run twice.
        /// </summary>
        private void OnPublicAccountEnableChanged()
        {
            // Checking between facebook and twitter
            Tuple<bool, bool> TwitterFacebookEnabled = OutlookUiUtils.CheckPublicSocialAccountsActivated();

            if (_twitterEnabled != TwitterFacebookEnabled.Item1)
            {
                _twitterEnabled = TwitterFacebookEnabled.Item1;
                _region.PerformLayout();
                _region.Invalidate();
            }
            if (_facebookEnabled != TwitterFacebookEnabled.Item2)
            {
                _facebookEnabled = TwitterFacebookEnabled.Item2;
                _region.PerformLayout();
                _region.Invalidate();
            }
        }

        /// <summary>
        /// Also called from the constructor with null arguments. It decides whether to show the
        /// not-connected alert (a providers manager exists, has no providers, and the
        /// do-not-connect setting is off), refreshes the provider suffix in every cached Minevio
        /// tooltip, and swaps the default icon when the default provider id changed.
        /// </summary>
        private void OnServiceProviderChanged(object sender, MinevioProvidersChangedEventArgs args)
        {
            bool showSelectProvider = OutlookContext.Context.ProvidersManager != null && OutlookContext.Context.ProvidersManager.IsEmpty && !ConfigManager.IsSettingTrue(MachineSetting.CRM_DoNotConnectToMinevio);
            var providerId = GetDefualtProviderId();
            // A new default provider gets a fresh icon that starts hidden until
            // OnSocialDataCleared or UpdateButtonsState shows it.
            var defMinevioProfileImage = GetMinevioImage(providerId);

            if (SolvaTraContext.Context.ProvidersManager != null)
            {
                foreach (var kvp in _minevioProfileImages)
                {
                    var provider = SolvaTraContext.Context.ProvidersManager.GetProviderById(kvp.Key);

                    if (provider != null)
                    {
                        var suffix = provider.InstanceName;
                        var profileTooltipSuffix = Environment.NewLine + suffix;
                        kvp.Value.TooltipText = OStrings.O_SocialBar_Mini_MinevioProfile_ToolTip + profileTooltipSuffix;
                        kvp.Value.TooltipDisabledText = OStrings.O_SocialBar_Mini_MinevioProfile_Disabled_ToolTip + profileTooltipSuffix;
                    }
                }
            }

            // Relayout is skipped when neither the alert state nor the default icon changed, since
            // tooltip updates need no repaint.
            if (_accountAlertLabel.Visible != showSelectProvider || defMinevioProfileImage != _defaultMinevioProfileImage)
            {
                _defaultMinevioProfileImage = defMinevioProfileImage;
                _accountAlertLabel.Visible = showSelectProvider;

                _region.PerformLayout();
                _region.Invalidate();
            }
        }

        /// <summary>
        /// Removes every handler added in the constructor and in GetMinevioImage, so the global and
        /// static event sources no longer call into this instance after its region is gone.
        /// </summary>
        private void OnDisposed(object sender, EventArgs e)
        {
            _region.Layout -= OnLayout;
            _region.Disposed -= OnDisposed;
            _region.VisibleChanged -= OnVisibleChanged;
            _region.Paint -= OnPaint;

            foreach (var minevioImage in _minevioProfileImages.Values)
            {
                minevioImage.Click -= OnMinevioProfileImageClick;
            }
            _linkinProfileImage.Click -= OnLinkinProfileImageClick;
            _facebookProfileImage.Click -= OnFacebookProfileImageClick;
            _twitterProfileImage.Click -= OnTwitterProfileImageClick;
            _mailImage.Click -= OnMailImageClick;
            _contactEmailLabel.Click -= OnEmailLabelClick;
            _switchToFullImage.Click -= SwitchToFullLabelOnClick;
            _switchToFullLabel.Click -= SwitchToFullLabelOnClick;
            _moreContactsLabel.Click -= OnMoreContactsLabelClick;
            _accountAlertLabel.Click -= OnAccountAlertLabelClick;

            _dataContext.SocialDataCleared -= OnSocialDataCleared;
            _dataContext.ProfilesDataChanged -= OnProfilesDataChanged;
            _dataContext.AvatarDataChanged -= OnAvatarDataChanged;
            _dataContext.ParticipantsChanged -= OnParticipantsChanged;
            _dataContext.ProvidersDataChanged -= OnProviderDataChanged;

            SolvaTraContext.Context.GetEventHolder<SuperSearchEnableChangedEventArgs>().Event -= OnSuperSearchEnableChangedEvent;
            SolvaTraContext.Context.GetEventHolder<BrandingChangedEventArgs>().Event -= OnBrandingChangedEvent;
            SolvaTraContext.Context.GetEventHolder<MinevioProvidersChangedEventArgs>().Event -= OnServiceProviderChanged;
            SolvaTraContext.Context.GetEventHolder<AutomationOpenSocialDropDownEventArgs>().Event -= OnAutomationOpenSocialDropDown;
            AccountsConfigManager.DetectedAccountAdded -= OnAccountAdded;
            AccountsConfigManager.DetectedAccountDeleted -= OnAccountRemoved;
            
            // Both GDI objects belong to this instance and are released here; the border pen is
            // only set under the 2003 host.
            _topRectangleBrush.Dispose();
            _borderPen.SafeDispose(true);
        }
    }
}
