/*
 * Lets the user choose where a status update is posted: a label followed either by a fixed "entire
 * community" display or by a people and places autocomplete text box. UpdateData decides which of
 * the two is visible from the server's core API major version and builds a synthetic
 * entire-community container. That container is the only choice on version 2. On version 3 and
 * above it is pre-added to the text box and appended to the recent places list. The label and the
 * community display are light child controls, while the text box is a real WinForms control added
 * to the parent. Layout and PaintBackground therefore position and frame it by hand, and
 * SelectedLocation reads whichever of the two is visible.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CommonUI;
using CommonUI.AutoComplete;
using CommonUI.Files.EditCollaborators;
using CommonUI.LightUi;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common.Strings;

namespace EltaRel.Components.Post
{
    internal sealed class StatusUpdatePostToLocation : LightContainer
    {
        /// <summary>
        /// The text box gets no ServiceProvider here; UpdateData must supply one before searches or
        /// the recent places override can run.
        /// </summary>
        public StatusUpdatePostToLocation(Control parent)
            : base(parent, mayGetFocus: false, enableDoubleBuffering: false)
        {
            _postToLabel = new LightLabel(OStrings.O_Post_StatusUpdate_PostLocation_Label, RenderUtils.Segoe8);
            AddChildControl(_postToLabel);

            _placesTextBox = new PeoplePlacesTextBox();
            _placesTextBox.SearchMode = PeoplePlacesSearchMode.ContainersByDefaultAndPeopleFromCollab;
            _placesTextBox.SearchPlaceFilter = SearchPlaceFilter.SbsPlacesWithLocationMember;
            _placesTextBox.RecentPlacesContentType = MinevioObjectTypes.Blogpost;

            _placesTextBox.ShowRecentPlaces = true;
            _placesTextBox.Font = RenderUtils.Segoe8;
            _placesTextBox.InfoText = OStrings.O_Post_StatusUpdate_PostLocation_InfoText;
            _placesTextBox.OverrideRecentPlaces += OverrideRecentPlaces;
            parent.Controls.Add(_placesTextBox);

            _entireCommunityControl = new MinevioContainerControl();
            AddChildControl(_entireCommunityControl);
        }

        /// <summary>
        /// With the community display visible this is the synthetic container. Otherwise it is the
        /// text box's first item, or null when the box is empty or that item is not a
        /// MinevioContainer, such as a person.
        /// </summary>
        public MinevioContainer SelectedLocation
        {
            get
            {
                MinevioContainer container = null;
                if (_entireCommunityControl.Visible)
                {
                    container = _entireCommunityContainer;
                }
                else if (_placesTextBox.Items.Length > 0)
                {
                    container = _placesTextBox.Items[0] as MinevioContainer;
                }
                return container;
            }
        }

        /// <summary>
        /// Forwards to the text box because this container is created with mayGetFocus false and
        /// cannot take tab focus itself.
        /// </summary>
        public int TabIndex
        {
            get
            {
                return _placesTextBox.TabIndex;
            }
            set
            {
                _placesTextBox.TabIndex = value;
            }
        }

        /// <summary>
        /// The provider must be non-null. Major version 2 shows the fixed display and hides the
        /// text box, and 3 or above does the reverse. Any other major version leaves visibility as
        /// it was, while still storing the provider and rebuilding the container.
        /// </summary>
        public void UpdateData(IMinevioServiceProvider provider)
        {
            ArgChecker.AssertArgNotNull(provider, "provider");

            _placesTextBox.ServiceProvider = provider;

            _entireCommunityContainer = CreateEntireCommunityContainer(provider);

            if (provider.SbsServerInfo.CoreApiVersion.Major == 2)
            {
                _entireCommunityControl.Visible = true;
                _placesTextBox.Visible = false;
                _entireCommunityControl.InitData(_entireCommunityContainer, false);
            }
            else if (provider.SbsServerInfo.CoreApiVersion.Major >= 3)
            {
                _entireCommunityControl.Visible = false;
                _placesTextBox.Visible = true;
                _placesTextBox.Add(_entireCommunityContainer);
            }

            // Layout must run again here because which control is visible may have just changed.
            Layout();
        }

        /// <summary>
        /// Positions the label at x 0 and places the visible control beside it, clamping its width
        /// to MaxWidth. Height is always taken from the text box plus 6, even when the text box is
        /// hidden.
        /// </summary>
        protected override void Layout()
        {
            _postToLabel.Left = 0;

            if (_entireCommunityControl.Visible)
            {
                _entireCommunityControl.Top = 5;
                _entireCommunityControl.Left = _postToLabel.Right + HiDpiUtils.ScaleValue(TopPadding);
                _entireCommunityControl.MaxWidth = MaxWidth - _entireCommunityControl.Left;
                _entireCommunityControl.PerformLayout();

                // Centres the label against the community display; for example, a display height
                // of 20 at top 5 and a label height of 14 give a label top of 3+5 = 8.
                _postToLabel.Top = (_entireCommunityControl.Height - _postToLabel.Height) / 2 + _entireCommunityControl.Top;
                Width = Math.Min(MaxWidth, _entireCommunityControl.Right);
            }
            else
            {
                // The text box lives in the parent, so its position is computed from this
                // container's TopDeep and the label's RightDeep instead of local coordinates.
                _placesTextBox.Top = TopDeep + TopPadding;
                _placesTextBox.Left = _postToLabel.RightDeep + HiDpiUtils.ScaleValue(6);
                _placesTextBox.Width = MaxWidth - _placesTextBox.Left;

                // Centres the label on the text box, then converts back to local coordinates by
                // subtracting TopDeep minus the box top. For example, with TopDeep 100, box top
                // 103, box height 20 and label height 14, this gives 3+3 = 6.
                _postToLabel.Top = (_placesTextBox.Height - _postToLabel.Height) / 2 - (TopDeep - _placesTextBox.Top);
                Width = _placesTextBox.Right;
            }
            Height = _placesTextBox.Height + 6;
            InvalidateUi();
        }

        protected override void PaintBackground(Graphics g, Rectangle clipRectangle)
        {
            if (!_entireCommunityControl.Visible)
            {
                //This is a hack to make the control seems like an TextBox control.
                var pen = Pens.DarkGray;
                // The rectangle starts TopPadding to the left of and above the text box and uses
                // the box's own back colour, so the box appears to sit inside a bordered field.
                var rect = new Rectangle(_placesTextBox.Left - TopPadding, _placesTextBox.Top - TopPadding, _placesTextBox.Width + TopPadding + 1, _placesTextBox.Height + 6 - 1);
                g.FillRectangle(RenderUtils.GetBrush(_placesTextBox.BackColor), rect);
                g.DrawRectangle(pen, rect);
            }
            else
            {
                base.PaintBackground(g, clipRectangle);
            }
        }

        /// <summary>
        /// Replaces the text box's recent places with the place service's combined places plus the
        /// entire-community container at the end. When the service returns null, the callback still
        /// receives null so the text box is not left waiting.
        /// </summary>
        private void OverrideRecentPlaces(IOperationHandle operationHandle, System.Action<MinevioObjectBase[]> callback)
        {
            _placesTextBox.ServiceProvider.PlaceService.GetCombinedPlaces(true, _placesTextBox.RecentPlacesContentType, operationHandle, (containers, e) =>
            {
                if (containers != null)
                {
                    containers.Add(_entireCommunityContainer);
                    callback(containers.Cast<MinevioObjectBase>().ToArray());
                }
                else
                {
                    callback(null);
                }
            });
        }

        /// <summary>
        /// Fixed id given to every entire-community container this class builds, so callers can
        /// compare a SelectedLocation against it.
        /// </summary>
        public static readonly MinevioObjectId TheEntireCommunityId = new MinevioObjectId(-200L, -200);

        private static MinevioContainer CreateEntireCommunityContainer(IMinevioServiceProvider provider)
        {
            // The display name comes from the server instance name, and the CSS class ties the
            // icon to this provider's UniqueId.
            var entireCommunityContainer = new MinevioContainer(TheEntireCommunityId) { Name = CommonUiUtils.GetEntireCommunityText(provider.SbsServerInfo.InstanceName) };
            entireCommunityContainer.CssClass = "provider-icon-" + provider.UniqueId;
            return entireCommunityContainer;
        }

        /// <summary>
        /// Rebuilt on each UpdateData call and null before the first one.
        /// </summary>
        private MinevioContainer _entireCommunityContainer;
        /// <summary>
        /// Used both as spacing in Layout and as the inset of the painted frame, so changing it
        /// moves both.
        /// </summary>
        private const int TopPadding = 3;
        private readonly LightLabel _postToLabel;
        private readonly PeoplePlacesTextBox _placesTextBox;
        private readonly MinevioContainerControl _entireCommunityControl;
    }
}
