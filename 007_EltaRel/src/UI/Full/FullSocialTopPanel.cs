/*
 * Draws and lays out the top strip of a per-explorer social panel: a branded header band, logo,
 * avatar, contact name and email, edit controls, three profile tabs, and a contact-data control
 * that this panel sizes and places inside its region. The constructor builds lightweight child
 * components, takes the data context keyed by the region's window handle, and subscribes to its
 * change events and to global branding and automation events. Each data handler updates label text
 * or click enablement, then calls PerformLayout and Invalidate, so OnLayout recomputes positions
 * before OnPaint draws the bands and separators that depend on them. Tab selection funnels through
 * ChangeCurrentContactTab, which keeps the current tab bold and unclickable and tells the data
 * control which page to show through the tab's Tag.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CommonUI;
using CommonUI.LightUi;
using Office.Common.ContextEvents;
using EltaRel.Properties;
using EltaRel.UI.Entity;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.CustomRegions;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Events.Automation;
using SolvaTra.Outlook.Common.Social;
using SolvaTra.Outlook.Common.Strings;

namespace EltaRel.UI.Full
{
	internal sealed class FullSocialTopPanel : Control
	{
		private readonly SocialBarDataContext _dataContext;
		private readonly ExplorerCustomRegionControlBase _region;

		/// <summary>
		/// Not readonly because OnBrandingChangedEvent disposes it and replaces it with a brush of
		/// the new brand color; Dispose releases whichever instance is current.
		/// </summary>
		private Brush _brandBackColorBrush;

		private readonly LightImage _logoImage;
		private readonly LightImage _maximizeImage;
		private readonly LightImageDefault _avatarImage;
		private readonly LightImage _editImage;
		private readonly LightLabel _editLink;
		private readonly LightImage _moreContactsImage;
		private readonly LightLabel _contactNameLabel;
		private readonly LightLabel _contactEmailLabel;
		private readonly LightLabel _contactInfoTabLabel;
		private readonly LightLabel _contactBioTabLabel;
		private readonly LightLabel _contactExpTabLabel;
		/// <summary>
		/// Starts as the info tab; only ChangeCurrentContactTab reassigns it, and its Tag (0, 1 or
		/// 2) picks the page shown in the contact-data control.
		/// </summary>
		private LightLabel _currentContactTab;

		/// <summary>
		/// Added to the region's Controls rather than to this panel, so it is a sibling whose
		/// bounds are set by LayoutContactDataTabs.
		/// </summary>
		private readonly FullSocialContactDataControl _contactDataControl;
		/// <summary>
		/// Built with this panel as parent; OnLayout stretches it to full width near the bottom,
		/// and the data control's height ends above it.
		/// </summary>
		private readonly FullSocialViewInPanel _viewInPanel;

		public FullSocialTopPanel(ExplorerCustomRegionControlBase region)
		{
			ArgChecker.AssertArgNotNull(region, "region");

			_region = region;

			DoubleBuffered = true;
			BackColor = Color.White;
			_brandBackColorBrush = new SolidBrush(OutlookContext.Context.BrandingManager.BackColor);

			_logoImage = new LightImage(this, OutlookContext.Context.BrandingManager.LogoImage, false);
			// Caps the logo at 60x30 scaled for the current DPI; the name label's maximum width is
			// computed from the logo's left edge.
			_logoImage.MaxSize = HiDpiUtils.ScaleValue(new Size(60, 30));
			_maximizeImage = new LightImage(this, CachedResources.ArrowUpLeft, true);
			_maximizeImage.Click += MaximizeImageOnClick;
			_avatarImage = new LightImageDefault(this, CommonUI.Properties.CachedResources.AvatarDefault, true);
			_avatarImage.SizeMode = LightImageSizeMode.Stretch;
			_avatarImage.Padding = new Padding(3);
			_avatarImage.BackColor = Color.White;
			_avatarImage.Click += OnAvatarImageClick;
			_editImage = new LightImage(this, CachedResources.PencilGrey, true);
			// Edit controls start hidden; OnParticipantsChanged shows them only when the data
			// context has a contact.
			_editImage.Visible = false;
			_editImage.Click += OnEditClicked;
			_editLink = new LightLabel(this, OStrings.O_SocialBar_Edit, RenderUtils.Segoe8, OutlookUiUtils.EditColor, true);
			_editLink.HoverFont = RenderUtils.Segoe8Underline;
			_editLink.Visible = false;
			_editLink.Click += OnEditClicked;
			_moreContactsImage = new LightImage(this, CachedResources.ArrowDown, true);
			_moreContactsImage.Click += OnMoreContactsLabelClick;
			// Hidden until there is more than one participant; see OnParticipantsChanged.
			_moreContactsImage.Visible = false;
			// Created without mouse handling; OnParticipantsChanged turns clicks on together with
			// the dropdown arrow.
			_contactNameLabel = new LightLabel(this, null, RenderUtils.Segoe11, Color.LightGray, false);
			_contactNameLabel.Click += OnMoreContactsLabelClick;
			_contactEmailLabel = new LightLabel(this, null, RenderUtils.Segoe8, RenderUtils.LinkBlueColor, true);
			_contactEmailLabel.Click += OnEmailLabelClick;
			// Tag values 0, 1 and 2 are the page indexes passed to SelectDataControl and the
			// indexes the automation event uses; info starts bold in the selected color to match
			// _currentContactTab.
			_contactInfoTabLabel = new LightLabel(this, OStrings.O_SocialBar_Full_TopPanel_Info_Label, RenderUtils.Segoe9Bold, OutlookUiUtils.TabSelectedColor, false);
			_contactInfoTabLabel.Tag = 0;
			_contactInfoTabLabel.Click += OnInfoTabClick;
			_contactBioTabLabel = new LightLabel(this, OStrings.O_SocialBar_Full_TopPanel_Bio_Label, RenderUtils.Segoe9, OutlookUiUtils.TabColor, false);
			_contactBioTabLabel.Tag = 1;
			_contactBioTabLabel.Click += OnBioTabOnClick;
			_contactExpTabLabel = new LightLabel(this, OStrings.O_SocialBar_Full_TopPanel_Experience_Label, RenderUtils.Segoe9, OutlookUiUtils.TabColor, false);
			_contactExpTabLabel.Tag = 2;
			_contactExpTabLabel.Click += OnExperienceTabClick;
			_currentContactTab = _contactInfoTabLabel;

			// One data context per explorer window handle; the four subscriptions below are
			// removed in Dispose.
			_dataContext = OutlookContext.Context.SocialManager.GetDataContext(region.WindowHandle);
			_dataContext.SocialDataCleared += OnSocialDataCleared;
			_dataContext.ProfilesDataChanged += OnProfilesDataChanged;
			_dataContext.AvatarDataChanged += OnAvatarDataChanged;
			_dataContext.ParticipantsChanged += OnParticipantsChanged;

			_viewInPanel = new FullSocialViewInPanel(this, _dataContext);
			_contactDataControl = new FullSocialContactDataControl(_dataContext);
			_region.Controls.Add(_contactDataControl);

			// Global events; the automation handlers compare the event's explorer id with this
			// region's handle so only the matching window reacts.
			SolvaTraContext.Context.GetEventHolder<BrandingChangedEventArgs>().Event += OnBrandingChangedEvent;
			SolvaTraContext.Context.GetEventHolder<AutomationOpenSocialDropDownEventArgs>().Event += OnAutomationOpenSocialDropDown;
			SolvaTraContext.Context.GetEventHolder<AutomationSelectSocialProfileTabEventArgs>().Event += OnAutomationSelectSocialProfileTab;
		}

		private void OnParticipantsChanged()
		{
			// Gated on the region's visibility, while the other data handlers check this control's
			// own Visible.
			if (_region.Visible)
			{
				// Example: two participants make the arrow visible and the name clickable to open
				// the dropdown; one participant hides the arrow and makes the name ignore clicks.
				bool visible = _dataContext.Participants.Count > 1;
				_moreContactsImage.Visible = visible;
				_contactNameLabel.HandleMouse = visible;
				_contactNameLabel.Text = _dataContext.ContactDisplayName;
				_contactEmailLabel.Text = _dataContext.ContactEmail;
				// A null contact hides both edit controls; OnLayout may still hide the link when
				// space before the info tab is short.
				_editImage.Visible = _editLink.Visible = _dataContext.Contact != null;
				PerformLayout();
				Invalidate();
			}
		}

		private void OnSocialDataCleared()
		{
			if (Visible)
			{
				// Resets the avatar to its default and turns off avatar switching; the info tab
				// becomes current and all three tabs stop taking clicks until
				// UpdateContactDataTabs re-enables those with data.
				_avatarImage.SetPrimaryImage(null);
				_avatarImage.HandleMouse = false;
				_contactNameLabel.Text = _dataContext.ContactDisplayName;
				// ChangeCurrentContactTab makes the previous tab clickable again, so the three
				// HandleMouse = false lines must come after it.
				ChangeCurrentContactTab(_contactInfoTabLabel);
				_contactInfoTabLabel.HandleMouse = false;
				_contactBioTabLabel.HandleMouse = false;
				_contactExpTabLabel.HandleMouse = false;

				PerformLayout();
				Invalidate();
			}
		}

		private void OnProfilesDataChanged()
		{
			if (Visible)
			{
				_contactNameLabel.Text = _dataContext.ContactDisplayName;
				// Only enables tabs; it never disables one or changes the current tab.
				UpdateContactDataTabs();

				PerformLayout();
				Invalidate();
			}
		}

		private void OnAvatarDataChanged()
		{
			if (Visible)
			{
				// Clicking the avatar switches images only when more than one avatar exists.
				_avatarImage.HandleMouse = _dataContext.HasMultiAvatar;
				_avatarImage.SetPrimaryImage(_dataContext.UserAvatarUrl);
				PerformLayout();
				Invalidate();
			}
		}

		private void MaximizeImageOnClick(LightComponent control, LightMouseEventArgs e)
		{
			// Raised as a context-wide event carrying this window handle rather than acting on the
			// region directly.
			SolvaTraContext.Context.Invoke(this, new ToggleSocialBarEventArgs(_region.WindowHandle));
		}

		private void OnAvatarImageClick(LightComponent control, LightMouseEventArgs e)
		{
			_dataContext.SwitchAvatar();
		}

		private void OnEditClicked(LightComponent control, LightMouseEventArgs e)
		{
			// Modal; the using block disposes the editor after the dialog closes.
			using (var editor = new EntityEditor(_dataContext))
			{
				editor.ShowDialog();
			}
		}

		private void OnEmailLabelClick(LightComponent control, LightMouseEventArgs e)
		{
			try
			{
				// Only a single left click with a non-empty email opens a new mail; any exception
				// is logged with the address instead of leaving the click handler.
				if (e.Button == MouseButtons.Left && e.Clicks == 1 && !_dataContext.ContactEmail.IsNullOrEmpty())
				{
					SolvaTraContext.Context.Invoke(this, new OpenNewMailEventArgs(_dataContext.ContactEmail, null, null));
				}
			}
			catch (Exception ex)
			{
				_log.ErrorFormatEx("Failed creating new mail to '{0}'.", ex, _dataContext.ContactEmail);
			}
		}

		private void OnMoreContactsLabelClick(LightComponent control, LightMouseEventArgs e)
		{
			// The dropdown opens just below the name label: X at the label's left, Y at its bottom
			// plus 3 px.
			OutlookUiUtils.ShowContactsDropdown(this, _region.WindowHandle, _dataContext, _contactNameLabel.Location.X, _contactNameLabel.Location.Y + _contactNameLabel.Height + 3);
		}

		private void OnAutomationOpenSocialDropDown(object sender, AutomationOpenSocialDropDownEventArgs e)
		{
			if (e.SenderExplorerId == _region.WindowHandle && _region.Visible)
			{
				// Reuses the click handler; the null mouse args are never read there.
				OnMoreContactsLabelClick(_contactNameLabel, null);
			}
		}

		/// <summary>
		/// Tabs by index: 0 info, 1 bio, 2 experience; only a tab that a click could pick is selected.
		/// </summary>
		private void OnAutomationSelectSocialProfileTab(object sender, AutomationSelectSocialProfileTabEventArgs e)
		{
			// Array order matches the Tags set in the constructor. Example: TabIndex 1 selects bio
			// only if bio accepts clicks, meaning it has data and is not already current; 3 or -1
			// is ignored.
			var tabs = new[] { _contactInfoTabLabel, _contactBioTabLabel, _contactExpTabLabel };
			if (e.SenderExplorerId == _region.WindowHandle && e.TabIndex >= 0 && e.TabIndex < tabs.Length && tabs[e.TabIndex].HandleMouse)
			{
				ChangeCurrentContactTab(tabs[e.TabIndex]);
			}
		}

		private void OnInfoTabClick(LightComponent control, LightMouseEventArgs e)
		{
			ChangeCurrentContactTab(_contactInfoTabLabel);
		}

		private void OnBioTabOnClick(LightComponent control, LightMouseEventArgs e)
		{
			ChangeCurrentContactTab(_contactBioTabLabel);
		}

		private void OnExperienceTabClick(LightComponent control, LightMouseEventArgs e)
		{
			ChangeCurrentContactTab(_contactExpTabLabel);
		}

		private void ChangeCurrentContactTab(LightLabel tabLabel)
		{
			// Picking the tab that is already current does nothing.
			if (_currentContactTab != tabLabel)
			{
				var previousContactTab = _currentContactTab;
				_currentContactTab = tabLabel;
				_currentContactTab.Font = RenderUtils.Segoe9Bold;
				_currentContactTab.Color = OutlookUiUtils.TabSelectedColor;
				// The current tab ignores clicks; the tab being left becomes clickable again
				// whether or not it has data.
				_currentContactTab.HandleMouse = false;
				_currentContactTab.PerformLayout();
				previousContactTab.Font = RenderUtils.Segoe9;
				previousContactTab.Color = OutlookUiUtils.TabColor;
				previousContactTab.HandleMouse = true;
				previousContactTab.PerformLayout();
				// Unboxes the Tag set in the constructor; each of the three tabs holds an int.
				_contactDataControl.SelectDataControl((int)_currentContactTab.Tag);
				PerformLayout();
				Invalidate();
			}
		}

		private void UpdateContactDataTabs()
		{
			// A tab is enabled when it has data and is not current; once enabled it stays so until
			// OnSocialDataCleared or until it becomes current.
			if (!_contactInfoTabLabel.HandleMouse && _dataContext.HasInfo && _currentContactTab != _contactInfoTabLabel)
			{
				_contactInfoTabLabel.HandleMouse = true;
			}

			if (!_contactBioTabLabel.HandleMouse && _dataContext.HasBio && _currentContactTab != _contactBioTabLabel)
			{
				_contactBioTabLabel.HandleMouse = true;
			}

			if (!_contactExpTabLabel.HandleMouse && _dataContext.HasExperience && _currentContactTab != _contactExpTabLabel)
			{
				_contactExpTabLabel.HandleMouse = true;
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			// Brand-colored band across the top 36 scaled pixels.
			e.Graphics.FillRectangle(_brandBackColorBrush, 0, 0, Width, HiDpiUtils.ScaleValue(36));

			if (_viewInPanel.Visible)
			{
				// Hairline 6 scaled pixels above the view-in panel, drawn only while it is shown.
				e.Graphics.DrawLine(Pens.WhiteSmoke, 0, _viewInPanel.Top - HiDpiUtils.ScaleValue(6), Width, _viewInPanel.Top - HiDpiUtils.ScaleValue(6));
			}

			// 2 px rule just under the tab row, placed from the positions OnLayout gave the tabs.
			e.Graphics.FillRectangle(Brushes.LightGray, 0, _contactInfoTabLabel.Bottom + 1, Width, 2);

			// Half the gap between info and bio. Example: info right at 100 and bio left at 140
			// give 20, so the first separator is at x=120; the same offset after bio fits because
			// LayoutContactDataTabs keeps both gaps equal.
			int separatorsPad = (_contactBioTabLabel.Left - _contactInfoTabLabel.Right) / 2;
			e.Graphics.DrawLine(Pens.Gray, _contactInfoTabLabel.Right + separatorsPad, _contactInfoTabLabel.Top + 3, _contactInfoTabLabel.Right + separatorsPad, _contactInfoTabLabel.Bottom - 3);
			e.Graphics.DrawLine(Pens.Gray, _contactBioTabLabel.Right + separatorsPad, _contactBioTabLabel.Top + 3, _contactBioTabLabel.Right + separatorsPad, _contactBioTabLabel.Bottom - 3);

			e.Graphics.DrawRectangle(Pens.LightGray, 0, 0, Width - 1, Height - 1);
			// One-pixel frame drawn just outside the avatar.
			e.Graphics.DrawRectangle(Pens.LightGray, _avatarImage.LeftDeep - 1, _avatarImage.TopDeep - 1, _avatarImage.Width + 1, _avatarImage.Height + 1);

			base.OnPaint(e);
		}

		protected override void OnLayout(LayoutEventArgs levent)
		{
			// Order matters: avatar before edit controls, logo before the name label, name before
			// the arrow and email, view-in panel before the tabs, tabs before the edit-link width
			// and edit image position.
			_maximizeImage.Location = new Point(4, 4);
			_avatarImage.Location = new Point(10, 10);
			
			_editImage.Location = new Point(_avatarImage.Left + 4, _avatarImage.Bottom + 4);
			_editLink.Location = new Point(_editImage.Right + 1, _avatarImage.Bottom + 3);
			
			_logoImage.Location = new Point(Width - _logoImage.Width - 2, 3);

			_contactNameLabel.Location = new Point(_avatarImage.Right + 5, _logoImage.Top + HiDpiUtils.ScaleValue(8));
			// Leaves room for the arrow plus 2 px before the logo. Example: logo left 300, name
			// left 60, arrow 12 wide gives a max width of 226.
			_contactNameLabel.MaxWidth = _logoImage.Left - _contactNameLabel.Left - _moreContactsImage.Width - 2;
			_contactNameLabel.PerformLayout();
			_moreContactsImage.Location = new Point(_contactNameLabel.Right + 1, _contactNameLabel.Top + HiDpiUtils.ScaleValue(5));
			_contactEmailLabel.Location = new Point(_contactNameLabel.Left, HiDpiUtils.ScaleValue(40));
			_contactEmailLabel.MaxWidth = Width - _contactEmailLabel.Left - 1;
			_contactEmailLabel.PerformLayout();

			_viewInPanel.Width = Width;
			_viewInPanel.PerformLayout();
			_viewInPanel.Location = new Point(0, Height - _viewInPanel.Height - -HiDpiUtils.ScaleValue(3));

			LayoutContactDataTabs();

			// The link shows only when the edit image is shown and more than 10 scaled pixels
			// remain before the info tab; its width is then limited to that gap.
			_editLink.Visible = _editImage.Visible && _contactInfoTabLabel.Left - _editLink.Left > HiDpiUtils.ScaleValue(10);
			if (_editLink.Visible)
			{
				_editLink.MaxWidth = _contactInfoTabLabel.Left - _editLink.Left;
				_editLink.PerformLayout();
			}

			// If the default spot would overlap the info tab, the edit image is moved to end 2 px
			// before the tab.
			if (_avatarImage.Left + 4 + _editImage.Width > _contactInfoTabLabel.Left)
			{
				_editImage.Left = _contactInfoTabLabel.Left - _editImage.Width - 2;
			}
			else
			{
				_editImage.Left = _avatarImage.Left + 4;
			}
		}

		private void LayoutContactDataTabs()
		{
			// Tabs are right-aligned: experience 6 scaled pixels from the right edge, then bio and
			// info each 30 scaled pixels further left, all 3 scaled pixels below the avatar.
			_contactExpTabLabel.Location = new Point(Width - _contactExpTabLabel.Width - HiDpiUtils.ScaleValue(6), _avatarImage.Bottom + HiDpiUtils.ScaleValue(3));
			_contactBioTabLabel.Location = new Point(_contactExpTabLabel.Left - _contactBioTabLabel.Width - HiDpiUtils.ScaleValue(30), _avatarImage.Bottom + HiDpiUtils.ScaleValue(3));
			_contactInfoTabLabel.Location = new Point(_contactBioTabLabel.Left - _contactInfoTabLabel.Width - HiDpiUtils.ScaleValue(30), _avatarImage.Bottom + HiDpiUtils.ScaleValue(3));

			// When info would come within 30 scaled pixels of the edit image, both gaps shrink
			// from 30 to 10 by moving bio right 20 and info right 40.
			if (_contactInfoTabLabel.Left < _editImage.Right + HiDpiUtils.ScaleValue(30))
			{
				_contactBioTabLabel.Left += HiDpiUtils.ScaleValue(20);
				_contactInfoTabLabel.Left += HiDpiUtils.ScaleValue(40);
			}

			_contactDataControl.Location = new Point(1, _contactInfoTabLabel.Bottom + 3);
			// The data control fills from under the tabs to 6 scaled pixels above the view-in
			// panel, so OnLayout places the view-in panel first.
			_contactDataControl.Size = new Size(Width - 2, _viewInPanel.Top - _contactDataControl.Top - HiDpiUtils.ScaleValue(6));
		}

		private void OnBrandingChangedEvent(object sender, BrandingChangedEventArgs e)
		{
			// The old brush is released before replacement; PerformLayout follows because the name
			// label's width depends on the new logo's position.
			_brandBackColorBrush.SafeDispose();
			_brandBackColorBrush = new SolidBrush(SolvaTraContext.Context.BrandingManager.BackColor);
			_logoImage.Image = SolvaTraContext.Context.BrandingManager.LogoImage;
			_logoImage.PerformLayout();
			PerformLayout();
			Invalidate();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Unhooks the automation handlers and data-context events so the shared context no
				// longer calls into this disposed panel.
				SolvaTraContext.Context.GetEventHolder<AutomationOpenSocialDropDownEventArgs>().Event -= OnAutomationOpenSocialDropDown;
				SolvaTraContext.Context.GetEventHolder<AutomationSelectSocialProfileTabEventArgs>().Event -= OnAutomationSelectSocialProfileTab;
				_brandBackColorBrush.Dispose();
				if (_dataContext != null)
				{
					_dataContext.SocialDataCleared -= OnSocialDataCleared;
					_dataContext.ProfilesDataChanged -= OnProfilesDataChanged;
					_dataContext.AvatarDataChanged -= OnAvatarDataChanged;
					_dataContext.ParticipantsChanged -= OnParticipantsChanged;
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Logger for this class, used by the email click handler.
		/// </summary>
		private static readonly SolvaTra.Common.Logging.ILog _log = SolvaTra.Common.Logging.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	}
}
