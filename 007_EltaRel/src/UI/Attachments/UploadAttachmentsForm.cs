/*
 * Shows a caller-supplied list of string pairs in an AttachmentsListControl under a word-wrapped
 * header, and closes only when that control allows it. SetAttachments stores the list and passes
 * it to the control; Attachments returns the stored reference. OnLayout places the header, list
 * and button from the client size, and OnPaintBackground frames the list.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CommonUI;
using CommonUI.LightUi;
using SolvaTra.Common.Strings;
using SolvaTra.Outlook.Common.Strings;
using EltaRel.Properties;

namespace EltaRel.UI.Attachments
{
    public partial class UploadAttachmentsForm : Form
    {
        private readonly LightLabel _headerLabel;
        /// <summary>
        /// Null until SetAttachments is called.
        /// </summary>
        private List<Tuple<string, string>> _attachments;

        public UploadAttachmentsForm()
        {
            InitializeComponent();

            DoubleBuffered = true;
            ResizeRedraw = true;

            Text = OStrings.O_Attachment_UploadForm_Title;
            Icon = CachedResources.Icon_UploadAttachments;

            _cancelButton.Text = GStrings.G_Close;

            // Created after InitializeComponent, so any layout pass run before this line sees it
            // as null and OnLayout skips it.
            _headerLabel = new LightLabel(this, OStrings.O_Attachment_UploadForm_SubTitle, RenderUtils.Segoe9,
                RenderUtils.BlackColor, false);
            _headerLabel.Format = TextFormatFlags.WordBreak;
        }

        #region Properties

        public List<Tuple<string, string>> Attachments
        {
            get { return _attachments; }
        }

        #endregion

        public void SetAttachments(List<Tuple<string, string>> attachments)
        {
            _attachments = attachments;
            _attachmentsList.SetAttachments(attachments);
        }

        #region Events

        #region Buttons

        private void OnCancelButtonClick(object sender, EventArgs e)
        {
            // The form stays open unless CheckClose returns true.
            if (_attachmentsList.CheckClose())
            {
                Close();
                Dispose();
            }
        }

        #endregion

        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);

            // DrawRectangle covers width+1 pixels, so with the -1 offsets the frame sits one pixel
            // outside every edge of the list.
            e.Graphics.DrawRectangle(Pens.DarkGray, _attachmentsList.Left - 1, _attachmentsList.Top - 1,
                _attachmentsList.Width + 1, _attachmentsList.Height + 1);
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            if (_headerLabel != null)
            {
                _headerLabel.Location = HiDpiUtils.ScaleValue(new Point(8, 14));
                // Equal margins on both sides: with Left at 8 and a 523-wide client, MaxWidth is
                // 507.
                _headerLabel.MaxWidth = ClientRectangle.Width - 2 * _headerLabel.Left;
                _headerLabel.PerformLayout();

                _cancelButton.Location = new Point(ClientRectangle.Width - _cancelButton.Width - HiDpiUtils.ScaleValue(8),
                    ClientRectangle.Height - _cancelButton.Height - HiDpiUtils.ScaleValue(5));

                _attachmentsList.Location = new Point(_headerLabel.Left, _headerLabel.Bottom + HiDpiUtils.ScaleValue(16));
                _attachmentsList.Width = ClientRectangle.Width - 2*_attachmentsList.Left;
                // Needs the button placed first, since the list stretches down to a scaled 8 above
                // its top.
                _attachmentsList.Height = _cancelButton.Top - _attachmentsList.Top - HiDpiUtils.ScaleValue(8);
            }
        }

        #endregion
    }
}
