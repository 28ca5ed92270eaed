/*
 * Draws one fixed-size profile tile: an avatar above a one-line name, on a light-gray fill when
 * the tile is current and white otherwise, with an optional provider icon in the avatar's
 * lower-right corner. When the profile has a ProfileUri, Layout builds a triangle in the top-right
 * corner that Paint fills and marks with an icon. While the pointer is inside that triangle,
 * MouseMove hides the tile's content and shows an "open online" caption. A left click in the
 * triangle opens the URI; any other left click raises ProfileClicked, which carries null for the
 * placeholder "none" tile.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CommonUI;
using CommonUI.LightUi;
using SolvaTra.Common.Context;
using SolvaTra.Common.Objects.Social;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common.Social;
using SolvaTra.Outlook.Common.Strings;

namespace EltaRel.UI.Entity
{
    internal sealed class ProfileBox : LightContainer
    {
        #region Fields.

        /// <summary>
        /// Null for the placeholder "none" tile; members that read profile data check it directly
        /// or go through _showOnlineVisible, which is false whenever this is null.
        /// </summary>
        private readonly SocialProfile _profile;
        private readonly bool _isCurrent;
        private readonly LightImageDefault _avatar;
        private readonly LightImage _providerIcon;
        private readonly LightLabel _displayName;
        /// <summary>
        /// Latch set once a non-null avatar has been applied, so later AvatarDataChanged calls
        /// leave the image alone.
        /// </summary>
        private bool _wasAvatarSet;
        /// <summary>
        /// Non-null only while this tile has switched the parent's cursor to a hand; MouseLeave
        /// puts this value back on the parent and clears it.
        /// </summary>
        private Cursor _previousCursor;
        /// <summary>
        /// Triangle points in control-local coordinates, assigned only in Layout and only when
        /// _showOnlineVisible; Paint and the mouse handlers read it under the same flag, so they
        /// rely on Layout having run first.
        /// </summary>
        private Point[] _openOnlineTriangle;
        private readonly bool _showOnlineVisible;
        /// <summary>
        /// True while the pointer is inside the triangle; the content is hidden for that time so
        /// the caption can be read.
        /// </summary>
        private bool _showOnlineHover;

        #endregion

        public ProfileBox(SocialProfile profile, bool isCurrent, bool showProvider = false)
            : base(false, false)
        {
            _profile = profile;
            _isCurrent = isCurrent;
            // The default avatar stays visible until AvatarDataChanged supplies a primary image.
            _avatar = new LightImageDefault(CommonUI.Properties.CachedResources.AvatarDefault, false);
            _avatar.SizeMode = LightImageSizeMode.Zoom;
            _displayName = new LightLabel(null, RenderUtils.Segoe8, default(Color), false);
            AddChildControl(_avatar);
            AddChildControl(_displayName);

            if (_profile != null)
            {
                _displayName.Text = _profile.DisplayName;
                // The tooltip is the name alone, or the name and the title on two lines.
                TooltipText = _profile.Title.IsNullOrEmpty()
                                  ? _profile.DisplayName
                                  : _profile.DisplayName + Environment.NewLine + _profile.Title;
                if (showProvider)
                {
                    var profileId = profile.Id;
                    // Public profiles show the raw provider id; other profiles show the instance
                    // name of the provider looked up by that id.
                    var providerName = profileId.IsPublicProfile
                                           ? profileId.ProviderId
                                           : SolvaTraContext.Context.ProvidersManager.GetProviderById(profileId.ProviderId).InstanceName;
                    TooltipText = TooltipText + Environment.NewLine + providerName;
                    _providerIcon = new LightImage(OutlookUiUtils.GetProviderIcon(profileId.ProviderId), false);
                    // The icon is shrunk to fit within 16x16, so a larger image cannot cover the
                    // whole avatar.
                    _providerIcon.MaxSize = new Size(16, 16);
                    _providerIcon.SizeMode = LightImageSizeMode.ShrinkToFit;
                    AddChildControl(_providerIcon);
                }

                // The corner triangle exists only for profiles with a URI; the null-profile branch
                // leaves this false.
                _showOnlineVisible = _profile.ProfileUri != null;
            }
            else
            {
                // With no profile, the tile reads as the "none" choice and has no tooltip,
                // provider icon or triangle.
                _displayName.Text = OStrings.EntityEditor_NoneProfileName;
            }
        }

        #region Events.

        public event Action<SocialProfile> ProfileClicked;

        #endregion

        #region Public methods.

        /// <summary>
        /// The owner can call this on every data change: it returns early with no profile or once
        /// an avatar was set, and if the context has no avatar yet, a later call can still pick it
        /// up.
        /// </summary>
        public void AvatarDataChanged(SocialBarDataContext dataContext)
        {
            if (_profile == null || _wasAvatarSet)
            {
                return;
            }

            var avatar = dataContext.GetProfileAvatar(_profile.Id);
            if (avatar != null)
            {
                _avatar.SetPrimaryImage(avatar);
                InvalidateUi(false);
                _wasAvatarSet = true;
            }
        }

        #endregion

        #region Layout and share routines.

        /// <summary>
        /// Adds the control's deep left offset and scrolled top offset; e.g. (48,0) with LeftDeep
        /// 100 and TopDeepScroll 40 becomes (148,40), the space used for drawing and mouse hit
        /// tests.
        /// </summary>
        private Point ToAbsolutePoint(Point p)
        {
            return new Point(LeftDeep + p.X, TopDeepScroll + p.Y);
        }

        /// <summary>
        /// Shows or hides the avatar, the name and the optional icon together, then invalidates so
        /// the tile repaints without them.
        /// </summary>
        private void SetContentVisible(bool visible)
        {
            _displayName.Visible = _avatar.Visible = visible;
            if (_providerIcon != null)
            {
                _providerIcon.Visible = visible;
            }

            InvalidateUi(true);
        }

        protected override void PaintBackground(Graphics g, Rectangle clipRectangle)
        {
            // Width-1 and Height-1 keep the one-pixel border inside the control's own area.
            var bounds = new Rectangle(LeftDeep, TopDeepScroll, Width - 1, Height - 1);
            g.FillRectangle(_isCurrent ? Brushes.LightGray : Brushes.White, bounds);
            g.DrawRectangle(Pens.LightGray, bounds);
        }

        protected override void Paint(Graphics g, Rectangle clipRectangle)
        {
            // Children paint first, so the triangle, icon and caption land on top of them.
            base.Paint(g, clipRectangle);

            if (!_showOnlineVisible)
            {
                return;
            }

            var triangle = _openOnlineTriangle.Select(ToAbsolutePoint).ToArray();
            g.FillPolygon(Brushes.LightGray, triangle);
            var openOnline = Properties.CachedResources.OpenOnline;
            // The icon is right-aligned two scaled pixels from the right edge and one pixel below
            // the top, inside the triangle.
            g.DrawImageUnscaled(openOnline, RightDeep - openOnline.Width - HiDpiUtils.ScaleValue(2), TopDeepScroll + 1);

            if (_showOnlineHover)
            {
                // The caption is centered over the whole tile and wraps; SetContentVisible has
                // already hidden the avatar and name beneath it.
                TextRenderer.DrawText(g, OStrings.EntityEditor_OpenOnline, RenderUtils.Segoe9,
                                      new Rectangle(LeftDeep, TopDeepScroll, Width, Height), RenderUtils.LightBlueColor,
                                      TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak);
            }
        }

        protected override void Layout()
        {
            base.Layout();

            // The width is fixed, and the avatar is a square 10 scaled pixels narrower. Height
            // adds a 5 top margin, the avatar, a 3 gap, one name line and a 5 bottom margin; at
            // 100% scale with a 13-pixel font that is 70+3+10+13 = 96.
            Width = HiDpiUtils.ScaleValue(80);
            var avatarSize = Width - HiDpiUtils.ScaleValue(10);
            _avatar.Size = new Size(avatarSize, avatarSize);
            Height = avatarSize + HiDpiUtils.ScaleValue(3) + HiDpiUtils.ScaleValue(5) * 2 + _displayName.Font.Height;

            _displayName.MaxWidth = Width - HiDpiUtils.ScaleValue(6);
            _displayName.MaxHeight = _displayName.Font.Height;
            // The label is laid out here so that its Width reflects the clipped text before it is
            // centered below.
            _displayName.PerformLayout();

            _avatar.Location = new Point((Width - _avatar.Width) / 2, HiDpiUtils.ScaleValue(5));
            _displayName.Location = new Point((Width - _displayName.Width) / 2, _avatar.Bottom + HiDpiUtils.ScaleValue(3));

            if (_providerIcon != null)
            {
                // The provider icon overlaps the avatar's bottom-right corner.
                _providerIcon.Location = new Point(_avatar.Right - _providerIcon.Width, _avatar.Bottom - _providerIcon.Height);
            }

            if (_showOnlineVisible)
            {
                // The triangle spans the right 40% of the top edge and the same length down the
                // right edge; at width 80 its points are (48,0), (80,0) and (80,32).
                var point1 = new Point((int)(Width - Width * 0.4), 0);
                var point2 = new Point(Width, 0);
                var point3 = new Point(Width, (int)(Width * 0.4));
                _openOnlineTriangle = new[] { point1, point2, point3 };
            }
        }

        protected override void MouseMove(MouseEventArgs e)
        {
            base.MouseMove(e);
            var parent = GetParentControl();
            if (parent == null)
            {
                return;
            }

            // A move reported outside the bounds is handled as a leave, which restores the cursor
            // and the content.
            if (!IsMouseInControl(e.Location))
            {
                MouseLeave();
                return;
            }

            // The hand cursor is set only on the first move inside, not on every event.
            if (_previousCursor == null)
            {
                _previousCursor = Cursors.Arrow;
                parent.Cursor = Cursors.Hand;
            }

            if (!_showOnlineVisible)
            {
                return;
            }

            var triangle = _openOnlineTriangle.Select(ToAbsolutePoint).ToArray();
            if (CommonUiUtils.IsInPolygon(triangle, e.Location))
            {
                // Hover changes only on entering or leaving the triangle, so SetContentVisible and
                // its invalidation do not run on every move.
                if (!_showOnlineHover)
                {
                    _showOnlineHover = true;
                    SetContentVisible(false);
                }
            }
            else if (_showOnlineHover)
            {
                _showOnlineHover = false;
                SetContentVisible(true);
            }
        }

        protected override void MouseLeave()
        {
            base.MouseLeave();
            var parent = GetParentControl();
            if (parent != null && _previousCursor != null)
            {
                parent.Cursor = _previousCursor;
                _previousCursor = null;
            }

            if (_showOnlineHover)
            {
                _showOnlineHover = false;
                SetContentVisible(true);
            }
        }

        protected override void MouseClick(LightMouseEventArgs e)
        {
            base.MouseClick(e);
            if (e.Button != MouseButtons.Left)
            {
                return;
            }

            // A click inside the triangle opens the URI and returns, so ProfileClicked is not
            // raised for that click.
            if (_showOnlineVisible)
            {
                var triangle = _openOnlineTriangle.Select(ToAbsolutePoint).ToArray();
                if (CommonUiUtils.IsInPolygon(triangle, e.Location))
                {
                    CommonUtils.OpenUrlSafe(_profile.ProfileUri);
                    return;
                }
            }

            if (ProfileClicked != null)
            {
                ProfileClicked.Invoke(_profile);
            }
        }

        protected override void Disposed()
        {
            base.Disposed();
            // Clearing the event drops references to the subscribed handlers.
            ProfileClicked = null;
        }

        #endregion
    }
}
