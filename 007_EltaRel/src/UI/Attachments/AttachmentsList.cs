/*
 * Draws a header band with name and size captions and stacks one AttachmentListItem per attachment
 * below it. SetAttachments rebuilds the rows from (name, temp path) pairs, and all rows share one
 * PublishData instance. CheckClose asks for confirmation only when some row has an upload running.
 * Layout positions each row at full width and then sets this control's height to the bottom of the
 * last row.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CommonUI;
using CommonUI.Files;
using CommonUI.LightUi;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common.Strings;

namespace EltaRel.UI.Attachments
{
    internal sealed class AttachmentsList : LightContainer
    {
        private readonly LightLabel _headerNameLabel;
        private readonly LightLabel _headerSizeLabel;
        private readonly List<AttachmentListItem> _items = new List<AttachmentListItem>();

        public AttachmentsList(Control parent) :
            base(parent, true, false)
        {
            _headerNameLabel = new LightLabel(parent, OStrings.O_Attachment_UploadForm_HeaderName, RenderUtils.Segoe10Bold, Color.Gray, false);
            _headerNameLabel.IgnoreScroll = true;
            _headerSizeLabel = new LightLabel(parent, OStrings.O_Attachment_UploadForm_HeaderSize, RenderUtils.Segoe10Bold, Color.Gray, false);
            _headerSizeLabel.IgnoreScroll = true;
        }

        /// <summary>
        /// Item1 is the display name and Item2 the temp file path. Old rows are disposed and
        /// dropped before the new ones are created.
        /// </summary>
        public void SetAttachments(List<Tuple<string, string>> attachments)
        {
            foreach (AttachmentListItem attachment in _items)
            {
                attachment.Dispose();
            }
            _items.Clear();

            // One PublishData instance is shared by every row created below.
            PublishData uploadData = new PublishData();
            foreach (Tuple<string, string> attachment in attachments)
            {
                AttachmentListItem newAttachment = new AttachmentListItem();
                newAttachment.SetAttachment(attachment.Item1, attachment.Item2, uploadData);
                _items.Add(newAttachment);
                AddChildControl(newAttachment);
            }
        }

        /// <summary>
        /// Returns false only when an upload is running and the user picks No (key 0); otherwise
        /// closing may proceed.
        /// </summary>
        public bool CheckClose()
        {
            bool uploadInProgress = false;
            foreach (AttachmentListItem item in _items)
            {
                uploadInProgress = uploadInProgress || item.UploadInProgress;
            }

            if (uploadInProgress)
            {
                if (CommonUI.MessageBox.ShowQuestion(OStrings.O_Attachment_UploadForm_UploadCloseQuestion,
                    new Dictionary<int, string>
                    {
                        {1, GStrings.G_Yes},
                        {0, GStrings.G_No}
                    }) == 0)
                {
                    return false;
                }
            }

            return true;
        }

        protected override void PaintBackground(Graphics g, Rectangle clipRectangle)
        {
            // Header band height is the label's bottom plus its top margin, giving equal padding;
            // a label at top 4 with height 18 gives 26.
            int headerHeight = _headerNameLabel.BottomDeepScroll + _headerNameLabel.Top;
            g.FillRectangle(Brushes.WhiteSmoke, 0, 0, Width, headerHeight);
            g.DrawLine(Pens.LightGray, 0, headerHeight, RightDeep + 3, headerHeight);
        }

        protected override void Layout()
        {
            _headerNameLabel.Location = HiDpiUtils.ScaleValue(new Point(6, 4));
            // Rows are clipped to start below the header line, so scrolled rows do not paint over
            // it.
            int top = _headerNameLabel.BottomDeepScroll + _headerNameLabel.Top + 1;
            int y = _headerNameLabel.Bottom + _headerNameLabel.Top;
            foreach (AttachmentListItem item in _items)
            {
                item.Location = new Point(0, y);
                item.ClipBounds = new Rectangle(0, top, Width, Height - top);
                item.Width = Width;
                item.PerformLayout();
                y = item.Bottom;
            }

            // The size header aligns with the first row's size column, or falls back to mid-width
            // when there are no rows.
            _headerSizeLabel.Location = new Point(_items.Count > 0 ? _items[0].FileSizeOffset : (int)(Width * 0.5), _headerNameLabel.Top);
            Height = y;
        }
    }
}
