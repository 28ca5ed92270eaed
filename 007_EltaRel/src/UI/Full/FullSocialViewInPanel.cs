/*
 * Shows a gray label followed by a row of small clickable icons, one for each social profile the
 * data context holds, and opens the matching profile page when an icon is clicked. The fixed icons
 * are built in the constructor. Icons for providers keyed by provider id are created lazily by
 * GetMinevioImage and cached. Data-context events switch icon visibility and request a layout, and
 * Layout then places the visible icons left to right and hides the whole panel when HasProfies is
 * false. The constructor's three event subscriptions are removed in Disposed.
 */
using System.Collections.Generic;
using CommonUI;
using CommonUI.LightUi;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Outlook.Common.Social;
using Strings = SolvaTra.Outlook.Common.Strings.OStrings;
using SocialProfile = SolvaTra.Common.Objects.Social.SocialProfile;

namespace EltaRel.UI.Full
{
  internal sealed class FullSocialViewInPanel : LightContainer
  {
    private readonly SocialBarDataContext _dataContext;
    private readonly LightLabel _viewInLabel;
    /// <summary>
    /// Keyed by provider id, so each provider gets one image that is reused across profile changes.
    /// Entries are never removed, so images for providers that drop out stay in the dictionary and
    /// are only hidden.
    /// </summary>
    private readonly Dictionary<string, LightImage> _minevioProfileImages;
    private readonly LightImage _linkedinProfileImage;
    private readonly LightImage _facebookProfileImage;
    private readonly LightImage _twitterProfileImage;
    private readonly LightImage _producteevProfileImage;
    private readonly LightImage _fromLinkedinImage;

    public FullSocialViewInPanel(System.Windows.Forms.Control parent, SocialBarDataContext dataContext) : base(parent, true)
    {
      _minevioProfileImages = new Dictionary<string, LightImage>();
      _dataContext = dataContext;

      _viewInLabel = new LightLabel(Strings.O_SocialBar_Full_TopPanel_ViewIn_Label, RenderUtils.Segoe9, System.Drawing.Color.Gray, false);
      AddChildControl(_viewInLabel);

      _linkedinProfileImage = new LightImage(CommonUI.Properties.CachedResources.Linkedin, true);
      _linkedinProfileImage.Size = HiDpiUtils.ScaleValue(new System.Drawing.Size(16, 16));
      _linkedinProfileImage.Click += OnLinkinProfileImageClick;
      AddChildControl(_linkedinProfileImage);

      _facebookProfileImage = new LightImage(CommonUI.Properties.CachedResources.Facebook, true);
      _facebookProfileImage.Size = HiDpiUtils.ScaleValue(new System.Drawing.Size(16, 16));
      _facebookProfileImage.Click += OnFacebookProfileImageClick;
      AddChildControl(_facebookProfileImage);

      _twitterProfileImage = new LightImage(CommonUI.Properties.CachedResources.Twitter, true);
      _twitterProfileImage.Size = HiDpiUtils.ScaleValue(new System.Drawing.Size(16, 16));
      _twitterProfileImage.Click += OnTwitterProfileImageClick;
      AddChildControl(_twitterProfileImage);

      // No click handler is attached, so this icon only shows that a profile exists and never
      // opens anything.
      _producteevProfileImage = new LightImage(CommonUI.Properties.CachedResources.Producteev, false);
      _producteevProfileImage.Size = HiDpiUtils.ScaleValue(new System.Drawing.Size(16, 16));
      AddChildControl(_producteevProfileImage);

      // Badge pinned to the panel's top-right corner. OnProfilesDataChanged ties its visibility to
      // the LinkedIn icon's.
      _fromLinkedinImage = new LightImage(Properties.CachedResources.LinkedinBadge, false);
      _fromLinkedinImage.Visible = false;
      AddChildControl(_fromLinkedinImage);

      _dataContext.SocialDataCleared += OnSocialDataCleared;
      _dataContext.ProfilesDataChanged += OnProfilesDataChanged;
      SolvaTraContext.Context.GetEventHolder<BrandingChangedEventArgs>().Event += OnBrandingChangedEvent;
    }

    /// <summary>
    /// Returns the cached image for the profile's provider, or builds it on first use with the dark
    /// branding icon, the provider's instance name as tooltip and the shared click handler. Tag is
    /// reassigned on every call, so a click opens the profile passed most recently. If two profiles
    /// share a provider id, they share one image, and the later profile wins.
    /// </summary>
    private LightImage GetMinevioImage(SocialProfile minevioProfile)
    {
      LightImage img;

      string id = minevioProfile.Id.ProviderId;
      if (!_minevioProfileImages.TryGetValue(id, out img))
      {
        string instanceName = SolvaTraContext.Context.ProvidersManager.GetProviderById(id).InstanceName;
        img = new LightImage(SolvaTraContext.Context.BrandingManager.GetDarkIcon(id), true);
        img.Size = HiDpiUtils.ScaleValue(new System.Drawing.Size(16, 16));
        img.Click += OnMinevioProfileImageClick;
        img.TooltipText = instanceName;

        AddChildControl(img);
        _minevioProfileImages[id] = img;
      }

      img.Tag = minevioProfile;

      return img;
    }

    private void OnSocialDataCleared()
    {
      foreach (LightImage img in _minevioProfileImages.Values)
      {
        img.Visible = false;
      }

      _linkedinProfileImage.Visible = _facebookProfileImage.Visible = _twitterProfileImage.Visible = _producteevProfileImage.Visible = false;

      // Layout is requested only while the panel is shown.
      if (Visible)
        InvalidateLayout();
    }

    /// <summary>
    /// Ignored while the panel is hidden. The icon flags then keep their earlier values until a
    /// change arrives while the panel is visible.
    /// </summary>
    private void OnProfilesDataChanged()
    {
      if (Visible)
      {
        // Hide every cached image first, so providers missing from the new list stay hidden while
        // the current ones are switched back on below.
        foreach (LightImage img in _minevioProfileImages.Values)
        {
          img.Visible = false;
        }

        foreach (SocialProfile profile in _dataContext.MinevioProfiles)
        {
          GetMinevioImage(profile).Visible = true;
        }

        _linkedinProfileImage.Visible = _fromLinkedinImage.Visible = HasContactData(_dataContext.LinkinProfile);
        _facebookProfileImage.Visible = HasContactData(_dataContext.FacebookProfile);
        _twitterProfileImage.Visible = HasContactData(_dataContext.TwitterProfile);
        // Needs only a non-null profile and no URI, because this icon is never clicked through.
        _producteevProfileImage.Visible = _dataContext.ProducteevProfile != null;

        InvalidateLayout();
      }
    }

    /// <summary>
    /// A profile counts as usable only with a non-null ProfileUri. The result drives both icon
    /// visibility and the guard in OpenContactProfile.
    /// </summary>
    private static bool HasContactData(SocialProfile socialProfile)
    {
      return socialProfile != null && socialProfile.ProfileUri != null;
    }

    private void OnMinevioProfileImageClick(LightComponent control, LightMouseEventArgs e)
    {
      // Tag holds the SocialProfile that GetMinevioImage stored last for this provider.
      OpenContactProfile((SocialProfile)control.Tag);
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
    /// Does nothing for a null profile or one without a URI, for example when the data was cleared
    /// after the icon was drawn.
    /// </summary>
    private static void OpenContactProfile(SocialProfile profile)
    {
      if (HasContactData(profile))
      {
        SolvaTra.Common.Utilities.CommonUtils.OpenUrlSafe(profile.ProfileUri.ToString());
      }
    }

    protected override void Layout()
    {
      // Don't show the header container if there is no social contacts data.
      Visible = _dataContext.HasProfies;
      if (Visible)
      {
        Height = HiDpiUtils.ScaleValue(22);

        _viewInLabel.Location = new System.Drawing.Point(HiDpiUtils.ScaleValue(4), 0);

        // Counts icon slots in units of the LinkedIn image width, advancing 1.3 widths per visible
        // icon. At a width of 16 px, the third visible icon lands at label right + 2 + 2.6 × 16 =
        // label right + 43 after truncation, which leaves a gap of about 5 px between icons.
        double offsetRation = 0;

        foreach (SocialProfile minevioProfile in _dataContext.MinevioProfiles)
        {
          // Calling GetMinevioImage here also refreshes each image's Tag. Icons follow the order
          // of MinevioProfiles.
          LightImage minevioImage = GetMinevioImage(minevioProfile);
          if (minevioImage.Visible)
          {
            minevioImage.Location = new System.Drawing.Point((int)(_viewInLabel.Right + HiDpiUtils.ScaleValue(2) + offsetRation * _linkedinProfileImage.Width), _viewInLabel.Top);
            offsetRation += 1.3;
          }
        }

        if (_linkedinProfileImage.Visible)
        {
          _linkedinProfileImage.Location = new System.Drawing.Point((int)(_viewInLabel.Right + HiDpiUtils.ScaleValue(2) + offsetRation * _linkedinProfileImage.Width), _viewInLabel.Top);
          offsetRation += 1.3;
        }

        if (_facebookProfileImage.Visible)
        {
          _facebookProfileImage.Location = new System.Drawing.Point((int)(_viewInLabel.Right + HiDpiUtils.ScaleValue(2) + offsetRation * _linkedinProfileImage.Width), _viewInLabel.Top);
          offsetRation += 1.3;
        }

        if (_twitterProfileImage.Visible)
        {
          _twitterProfileImage.Location = new System.Drawing.Point((int)(_viewInLabel.Right + HiDpiUtils.ScaleValue(2) + offsetRation * _linkedinProfileImage.Width), _viewInLabel.Top);
          offsetRation += 1.3;
        }

        if (_producteevProfileImage.Visible)
        {
          _producteevProfileImage.Location = new System.Drawing.Point((int)(_viewInLabel.Right + HiDpiUtils.ScaleValue(2) + offsetRation * _linkedinProfileImage.Width), _viewInLabel.Top);
        }

        // Placed 3 scaled pixels in from the top-right corner, whether or not the badge is
        // visible.
        _fromLinkedinImage.Location = new System.Drawing.Point(Width - _fromLinkedinImage.Width - HiDpiUtils.ScaleValue(3), HiDpiUtils.ScaleValue(3));
      }
    }

    private void OnBrandingChangedEvent(object sender, BrandingChangedEventArgs e)
    {
      // The dictionary key is the provider id, so each cached icon is re-fetched from the branding
      // manager for its own provider.
      foreach (KeyValuePair<string, LightImage> image in _minevioProfileImages)
      {
        image.Value.Image = SolvaTraContext.Context.BrandingManager.GetDarkIcon(image.Key);
      }

      InvalidateLayout();
    }

    /// <summary>
    /// Unhooks the handlers added in the constructor, so neither the data context nor the shared
    /// context event keeps referring to this panel.
    /// </summary>
    protected override void Disposed()
    {
      base.Disposed();

      if (_dataContext != null)
      {
        _dataContext.SocialDataCleared -= OnSocialDataCleared;
        _dataContext.ProfilesDataChanged -= OnProfilesDataChanged;
      }

      SolvaTraContext.Context.GetEventHolder<BrandingChangedEventArgs>().Event -= OnBrandingChangedEvent;
    }
  }
}
