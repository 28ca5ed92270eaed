/*
 * Shows a dialog that lists a contact's profiles. It holds a bold header with the contact's
 * display name, a word-wrapped explanation, a ProfileListControl bound to the same data context,
 * and a close button. The constructor builds everything, and OnLayout places each piece by hand
 * from the current client size. The header, explanation and list stack from the top, and the
 * button is pinned to the bottom-right corner.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using CommonUI;
using CommonUI.LightUi;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Social;
using SolvaTra.Outlook.Common.Strings;
using EltaRel.Properties;
using SolvaTra.Common.Strings;

namespace EltaRel.UI.Entity
{
    internal sealed class EntityEditor : Form
    {
        private readonly ProfileListControl _profileList;

        private readonly LightLabel _titleLabel;
        private readonly LightLabel _subTitleLabel;
        private readonly Button _closeButton;

        public EntityEditor(SocialBarDataContext dataContext)
        {
            // Layout stays suspended until ResumeLayout(true) at the end of the constructor, so
            // layout runs with all controls and sizes in place instead of after each property set.
            SuspendLayout();

            // Title
            _titleLabel = new LightLabel(this, string.Format(OStrings.EntityEditor_DialogHeader, dataContext.ContactDisplayName), RenderUtils.Segoe10Bold);
            _subTitleLabel = new LightLabel(this, OStrings.EntityEditor_DialogExplanation, RenderUtils.Segoe9);
            _subTitleLabel.Format = TextFormatFlags.WordBreak;

            _profileList = new ProfileListControl(dataContext);

            // Close button
            _closeButton = new Button
            {
                AutoSize = true,
                DialogResult = DialogResult.Cancel,
                Text = GStrings.G_Close
            };
            _closeButton.Click += OnCloseClicked;
            // Setting CancelButton lets Escape trigger this button, and its Cancel DialogResult
            // closes a modal dialog even without the Click handler.
            CancelButton = _closeButton;

            ClientSize = HiDpiUtils.ScaleValue(new Size(500, 360));
            MaximizeBox = false;
            MinimizeBox = false;
            MinimumSize = new Size(450, 300);
            Name = "EntityEditor";
            StartPosition = FormStartPosition.CenterParent;
            Text = OStrings.EntityEditor_WindowTitle;
            Icon = CachedResources.Icon_EntityEditor;
            Controls.Add(_closeButton);
            Controls.Add(_profileList);
            ResumeLayout(true);
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            var rightOffset = HiDpiUtils.ScaleValue(10);
            var totalOffset = rightOffset*2;

            // Title
            _titleLabel.Location = new Point(rightOffset, rightOffset);
            _titleLabel.MaxWidth = ClientRectangle.Width - totalOffset;
            _titleLabel.PerformLayout();

            _subTitleLabel.Left = _titleLabel.Left;
            _subTitleLabel.Top = _titleLabel.Bottom + rightOffset;
            _subTitleLabel.MaxWidth = ClientRectangle.Width - totalOffset;
            _subTitleLabel.PerformLayout();

            // The minimum window height is recomputed on every layout so the list keeps at least
            // 50 scaled pixels. It adds the header, explanation and button heights, five gaps, the
            // 50 pixels and the window chrome (Height minus client height). At 100% scale with a
            // 20 px header, 30 px explanation, 23 px button and 39 px chrome: 20+30+23+50+50+39 =
            // 212.
            MinimumSize = new Size(MinimumSize.Width, _titleLabel.Height + _subTitleLabel.Height + _closeButton.Height + rightOffset * 5 + HiDpiUtils.ScaleValue(50) + Height - ClientRectangle.Height);

            // Close button
            _closeButton.Left = ClientRectangle.Width - _closeButton.Width - rightOffset;
            _closeButton.Top = ClientRectangle.Height - _closeButton.Height - rightOffset;

            _profileList.Left = _subTitleLabel.Left;
            _profileList.Top = _subTitleLabel.Bottom + rightOffset;
            _profileList.Width = ClientRectangle.Width - totalOffset;
            // The list fills the space between the explanation and the button, less one gap above
            // it and one gap below it.
            _profileList.Height = _closeButton.Top - _subTitleLabel.Bottom - totalOffset;
        }

        private void OnCloseClicked(object sender, EventArgs e)
        {
            Close();
        }
    }
}
