/*
 * Lays out a horizontal strip of ProfileBox tiles: a permanent "none" tile followed by one tile
 * per search result, scrolled one tile at a time by arrow triangles at both ends. UpdateData
 * replaces the result tiles and resets the scroll position. Layout then places tiles from
 * _startIndex onward, clips the first tile that does not fully fit and creates the right arrow
 * there; the left arrow exists whenever _startIndex is above zero. Tile clicks are forwarded
 * through ProfileClicked, while arrow clicks change _startIndex and request a new layout. Arrow
 * points are kept in local coordinates and shifted by LeftDeep/TopDeepScroll for painting and hit
 * tests.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CommonUI;
using CommonUI.LightUi;
using SolvaTra.Common.Objects.Social;

namespace EltaRel.UI.Entity
{
    internal sealed class ProfilesSearchResults : LightContainer
    {
        #region Fields.

        private readonly ProfileBox _noneProfile;
        private readonly List<ProfileBox> _resultsContainers = new List<ProfileBox>();
        /// <summary>
        /// Brush for both arrows; this control owns it and disposes it in Disposed.
        /// </summary>
        private readonly SolidBrush _brush;
        /// <summary>
        /// Count of leading tiles scrolled out of view, with the "none" tile as the first: 0 shows
        /// everything, 1 hides only the "none" tile, 2 also hides result 0, and so on.
        /// </summary>
        private int _startIndex;
        /// <summary>
        /// Both arrow arrays are reset to null and rebuilt on every Layout, so null means the arrow
        /// is not drawn and cannot be clicked.
        /// </summary>
        private Point[] _leftArrow;
        private Point[] _rightArrow;
        /// <summary>
        /// Non-null while the cursor is a hand because the pointer is over an arrow.
        /// </summary>
        private Cursor _previousCursor;

        #endregion

        public ProfilesSearchResults()
            : base(false, false)
        {
            _brush = new SolidBrush(RenderUtils.BlackColor);
            _resultsContainers = new List<ProfileBox>();
            // A null-profile tile acts as the "none" choice; its clicks are forwarded just like
            // those of the result tiles.
            _noneProfile = new ProfileBox(null, false);
            _noneProfile.ProfileClicked += OnProfileClicked;
            AddChildControl(_noneProfile);
        }

        #region Events.

        public event Action<SocialProfile> ProfileClicked;

        #endregion

        #region Public methods.

        /// <summary>
        /// Disposes the previous result tiles and builds new ones, marking a tile current when its
        /// id equals currentlySelectedProfile; null results leave only the "none" tile. Paging
        /// restarts at 0.
        /// </summary>
        public void UpdateData(SocialProfile[] searchResults, SocialProfileId currentlySelectedProfile)
        {
            _startIndex = 0;
            foreach (var p in _resultsContainers)
            {
                p.Dispose();
            }

            _resultsContainers.Clear();
            if (searchResults != null)
            {
                foreach (var p in searchResults)
                {
                    var profileBox = new ProfileBox(p, p.Id == currentlySelectedProfile);
                    profileBox.ProfileClicked += OnProfileClicked;
                    _resultsContainers.Add(profileBox);
                    AddChildControl(profileBox);
                }
            }

            InvalidateLayout(true, false);
        }

        public void AvatarDataChanged(SolvaTra.Outlook.Common.Social.SocialBarDataContext dataContext)
        {
            // Only result tiles are updated; the "none" tile has no profile and would ignore the
            // call.
            foreach (var p in _resultsContainers)
            {
                p.AvatarDataChanged(dataContext);
            }
        }

        #endregion

        #region Handling events.

        private void OnProfileClicked(SocialProfile profile)
        {
            if (ProfileClicked != null)
            {
                ProfileClicked.Invoke(profile);
            }
        }

        private void OnLeftArrowClicked()
        {
            // Clamped at 0, so an extra click cannot scroll past the start.
            _startIndex = Math.Max(0, _startIndex - 1);
            InvalidateLayout(true, false);
        }

        private void OnRightArrowClicked()
        {
            // Capped at the result count; with 3 results, a value of 3 hides results 0 and 1 and
            // leaves result 2 as the first tile.
            _startIndex = Math.Min(_resultsContainers.Count, _startIndex + 1);
            InvalidateLayout(true, false);
        }

        #endregion

        #region Layout and share routines.

        protected override void Layout()
        {
            base.Layout();

            _leftArrow = null;
            _rightArrow = null;

            // The strip uses the "none" tile's height; ProfileBox.Layout gives every tile the same
            // size for the same font.
            var controlsHeight = _noneProfile.Height;

            var offsetX = HiDpiUtils.ScaleValue(3);
            // The arrow is a fifth of the tile height tall and half that wide. At height 96 and
            // 100% scale: arrowSize 19, arrowOffset 9, and the left arrow is (12,38), (12,57),
            // (3,47).
            var arrowSize = controlsHeight / 5;
            var arrowOffset = arrowSize / 2;

            if (this._startIndex > 0)
            {
                var point1 = new Point(offsetX + arrowOffset, (controlsHeight - arrowSize) / 2);
                var point2 = new Point(offsetX + arrowOffset, (controlsHeight - arrowSize) / 2 + arrowSize);
                var point3 = new Point(offsetX, (controlsHeight - arrowSize) / 2 + arrowSize / 2);
                _leftArrow = new[] { point1, point2, point3 };
            }
            // The left margin is reserved even when there is no left arrow, and the fit test keeps
            // the same margin free at the right for the right arrow.
            var offsetFromLeft = offsetX + arrowOffset + HiDpiUtils.ScaleValue(3);
            var offset = HiDpiUtils.ScaleValue(5);

            var left = offsetFromLeft;
            if (this._startIndex == 0)
            {
                _noneProfile.Visible = true;
                _noneProfile.Left = left;
                left += _noneProfile.Width + offset;
            }
            else
            {
                _noneProfile.Visible = false;
            }

            for (var i = 0; i < this._resultsContainers.Count; i++)
            {
                var p = _resultsContainers[i];
                // The clip is cleared on every pass, so a tile that was clipped earlier appears
                // whole once it fits.
                p.ClipBounds = Rectangle.Empty;
                // The index is offset by one because step 1 hides the "none" tile and not a
                // result.
                if (i < _startIndex - 1)
                {
                    p.Visible = false;
                    continue;
                }

                // The tile fits only if the width left after the right margin is strictly greater
                // than the tile's width.
                if (Width - left - offsetFromLeft > p.Width)
                {
                    p.Visible = true;
                    p.Left = left;
                    left += p.Width + offset;
                }
                else if (this._rightArrow == null)
                {
                    p.Visible = true;
                    p.Left = left;
                    // The first tile that does not fit stays visible but is clipped to the
                    // remaining width, and the right arrow is created here; every later tile falls
                    // to the hidden branch.
                    p.ClipBounds = new Rectangle(p.LeftDeep, p.TopDeepScroll, Width - left - offsetFromLeft, p.Height);
                    var point1 = new Point(Width - offsetX - arrowOffset, (controlsHeight - arrowSize) / 2);
                    var point2 = new Point(Width - offsetX - arrowOffset, (controlsHeight - arrowSize) / 2 + arrowSize);
                    var point3 = new Point(Width - offsetX, (controlsHeight - arrowSize) / 2 + arrowSize / 2);
                    _rightArrow = new[] { point1, point2, point3 };
                }
                else
                {
                    p.Visible = false;
                }
            }
        }

        protected override void Paint(Graphics g, Rectangle clipRectangle)
        {
            base.Paint(g, clipRectangle);

            if (_leftArrow != null)
            {
                // Local arrow points are shifted into the drawing space, in the same way as in the
                // mouse handlers.
                var triangle = _leftArrow.Select(p => new Point(LeftDeep + p.X, TopDeepScroll + p.Y)).ToArray();
                g.FillPolygon(_brush, triangle);
            }

            if (_rightArrow != null)
            {
                var triangle = _rightArrow.Select(p => new Point(LeftDeep + p.X, TopDeepScroll + p.Y)).ToArray();
                g.FillPolygon(_brush, triangle);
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

            var isInArrow = false;
            if (_leftArrow != null)
            {
                var left = _leftArrow.Select(p => new Point(LeftDeep + p.X, TopDeepScroll + p.Y)).ToArray();
                isInArrow = CommonUiUtils.IsInPolygon(left, e.Location);
            }
            if (!isInArrow && _rightArrow != null)
            {
                var right = _rightArrow.Select(p => new Point(LeftDeep + p.X, TopDeepScroll + p.Y)).ToArray();
                isInArrow = CommonUiUtils.IsInPolygon(right, e.Location);
            }

            // The hand cursor shows only while the pointer is over either arrow; moving off both
            // arrows puts back the stored cursor.
            if (isInArrow)
            {
                if (_previousCursor == null)
                {
                    parent.Cursor = Cursors.Hand;
                    _previousCursor = Cursors.Arrow;
                }
            }
            else if (_previousCursor != null)
            {
                parent.Cursor = this._previousCursor;
                _previousCursor = null;
            }
        }

        protected override void MouseLeave()
        {
            base.MouseLeave();
            var parent = GetParentControl();
            if (_previousCursor != null && parent != null)
            {
                parent.Cursor = _previousCursor;
                _previousCursor = null;
            }
        }

        protected override void MouseClick(LightMouseEventArgs e)
        {
            base.MouseClick(e);
            if (e.Button == MouseButtons.Left)
            {
                // Arrow tests run only if the click was not already marked handled. The left arrow
                // is tested first and marks the click handled, so one click cannot also move
                // right.
                if (!e.Handled)
                {
                    if (_leftArrow != null)
                    {
                        var left = _leftArrow.Select(p => new Point(LeftDeep + p.X, TopDeepScroll + p.Y)).ToArray();
                        if (CommonUiUtils.IsInPolygon(left, e.Location))
                        {
                            OnLeftArrowClicked();
                            e.Handled = true;
                        }
                    }
                }

                if (!e.Handled)
                {
                    if (_rightArrow != null)
                    {
                        var right = _rightArrow.Select(p => new Point(LeftDeep + p.X, TopDeepScroll + p.Y)).ToArray();
                        if (CommonUiUtils.IsInPolygon(right, e.Location))
                        {
                            OnRightArrowClicked();
                        }
                    }
                }
            }
        }

        protected override void Disposed()
        {
            base.Disposed();
            // The brush is released along with the control.
            _brush.Dispose();
            ProfileClicked = null;
        }

        #endregion
    }
}
