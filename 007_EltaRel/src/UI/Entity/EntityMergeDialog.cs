/*
 * Builds a fixed-size modal dialog entirely in code and lets the buttons' DialogResult values
 * close it. Labels are stacked top to bottom using a running top coordinate, and all sizes are
 * scaled for DPI. AddText measures each wrapped text to size its label. The three buttons are
 * placed right to left on the last row. On load the dialog is centred over the explorer whose
 * handle was passed in.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CommonUI;
using CommonUI.LightUi;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common.Social;
using SolvaTra.Outlook.Common.Strings;

namespace EltaRel.UI.Entity
{
    /// <summary>
    /// Asked when the chosen profile is already linked to another contact: shows that contact and
    /// returns Yes to combine the two, No to link the profile without combining, Cancel to do nothing.
    /// </summary>
    internal sealed class EntityMergeDialog : Form
    {
        private readonly LightImageDefault _avatar;
        /// <summary>
        /// This handle is used only for centring the dialog on load.
        /// </summary>
        private readonly IntPtr _explorerId;

        public EntityMergeDialog(IntPtr explorerId, EntitySummary entity)
        {
            _explorerId = explorerId;
            Text = CommonUiUtils.GetProductName();
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            BackColor = Color.White;
            Font = RenderUtils.Segoe9;
            DoubleBuffered = true;

            // At 100% scaling the content column is 380 px wide with 12 px margins.
            var margin = HiDpiUtils.ScaleValue(12);
            var width = HiDpiUtils.ScaleValue(380);
            var top = margin;

            // Each AddText call returns the y just below its label plus a 3 px gap, so the next
            // element starts there.
            top = AddText(OStrings.EntityMergeDialog_AlreadyLinkedText, RenderUtils.Segoe9, margin, top, width) + margin;

            _avatar = new LightImageDefault(this, CommonUI.Properties.CachedResources.AvatarDefault)
            {
                SizeMode = LightImageSizeMode.Zoom,
                Size = HiDpiUtils.ScaleValue(new Size(48, 48)),
                Location = new Point(margin, top)
            };
            // With no avatar URI, the default image from the constructor stays. A file URI is
            // passed as a local path; anything else is passed as its absolute URI text.
            if (entity.AvatarUri != null)
            {
                _avatar.SetPrimaryImage(entity.AvatarUri.IsFile ? entity.AvatarUri.LocalPath : entity.AvatarUri.AbsoluteUri);
            }
            // The details sit to the right of the 48 px avatar. At 100% they start at 12 + 48 + 12
            // = 72 and get 380 - 72 = 308 px of width.
            var detailsLeft = margin + _avatar.Width + margin;
            var detailsTop = AddText(entity.DisplayName, RenderUtils.Segoe10Bold, detailsLeft, top, width - detailsLeft);
            // Missing or empty title, company and phone are skipped, so no blank lines appear.
            var details = new[] { entity.Title, entity.Company, entity.PhoneNumber }.Where(d => !d.IsNullOrEmpty());
            foreach (var detail in details)
            {
                detailsTop = AddText(detail, RenderUtils.Segoe8, detailsLeft, detailsTop, width - detailsLeft);
            }
            // The next row starts below whichever is taller, the avatar or the text column.
            top = Math.Max(_avatar.Bottom, detailsTop) + margin;

            top = AddText(OStrings.EntityMergeDialog_IsThisQuestion, RenderUtils.Segoe9, margin, top, width);
            top = AddText(OStrings.EntityMergeDialog_ShouldCombineQuest, RenderUtils.Segoe9, margin, top, width) + margin;

            var cancel = AddButton("Cancel", DialogResult.Cancel);
            var linkOnly = AddButton("No", DialogResult.No);
            var combine = AddButton(OStrings.EntityMergeDialog_Combine, DialogResult.Yes);
            var right = margin + width;
            // Buttons are placed right to left from the column's right edge with a 6 px scaled
            // gap, so Cancel ends up rightmost and Combine leftmost.
            foreach (var button in new[] { cancel, linkOnly, combine })
            {
                button.Location = new Point(right - button.Width, top);
                right = button.Left - HiDpiUtils.ScaleValue(6);
            }
            // Enter chooses Combine (Yes) and Escape chooses Cancel.
            AcceptButton = combine;
            CancelButton = cancel;
            // The client height follows the buttons, so the dialog grows with the amount of text
            // it shows.
            ClientSize = new Size(width + 2 * margin, combine.Bottom + margin);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            this.CenterFormByWindow(_explorerId);
        }

        private int AddText(string text, Font font, int left, int top, int width)
        {
            // Null text is measured as empty. The 100000 height bound lets word wrap use as many
            // lines as needed within the given width.
            var size = TextRenderer.MeasureText(text ?? string.Empty, font, new Size(width, 100000), TextFormatFlags.WordBreak);
            var label = new Label { Text = text, Font = font, AutoSize = false, Location = new Point(left, top), Size = new Size(width, size.Height), ForeColor = RenderUtils.BlackColor };
            Controls.Add(label);
            return label.Bottom + HiDpiUtils.ScaleValue(3);
        }

        private Button AddButton(string text, DialogResult result)
        {
            // The button has a 75 px scaled minimum width. Its size is also set right away from
            // the preferred size and clamped to that minimum, so the width is known before the
            // caller places it.
            var button = new Button { Text = text, DialogResult = result, AutoSize = true, MinimumSize = new Size(HiDpiUtils.ScaleValue(75), 0) };
            Controls.Add(button);
            button.Size = button.GetPreferredSize(Size.Empty);
            button.Width = Math.Max(button.Width, button.MinimumSize.Width);
            return button;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _avatar.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
