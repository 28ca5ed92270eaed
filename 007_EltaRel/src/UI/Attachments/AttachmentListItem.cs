/*
 * One row of an attachment upload list: a file-type icon, the file name and size, and an action
 * slot that shows Upload, Cancel or an Uploaded label. SetAttachment has to run before any click,
 * because it creates the upload handler that the click handlers and callbacks use. Clicking Upload
 * starts the handler with the shared PublishData. Progress callbacks rewrite the percentage text
 * and trigger relayout. The completion callback then settles on one of three outcomes: canceled,
 * success (the name becomes a link to the returned uri) or error text. Whether an upload is
 * running is read from the visibility of the Cancel label.
 */
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using CommonUI;
using CommonUI.Files;
using CommonUI.GalleryImages;
using CommonUI.LightUi;
using SolvaTra.Common.Exceptions;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common.Strings;
using EltaRel.Components.Attachments;

namespace EltaRel.UI.Attachments
{
    internal sealed class AttachmentListItem : LightContainer
    {
        private readonly LightImage _fileIcon;
        private readonly LightLabel _fileNameLabel;
        private readonly LightLabel _fileSizeLabel;
        private readonly LightLabel _uploadLabel;
        private readonly LightLabel _cancelUploadLabel;
        private readonly LightLabel _uploadSuccessLabel;
        private readonly LightLabel _uploadStatusLabel;
        /// <summary>
        /// Display name, copied into the upload data's Title before every upload.
        /// </summary>
        private string _name;
        /// <summary>
        /// The same instance is handed to every row by AttachmentsList, so its Title is overwritten
        /// by whichever row uploads last.
        /// </summary>
        private PublishData _uploadData;
        /// <summary>
        /// Null until SetAttachment runs.
        /// </summary>
        private UploadAttachmentsHandler _uploadHandler;

        /// <summary>
        /// Only the Upload link starts visible; Cancel, Uploaded and the status line stay hidden
        /// until an upload changes state.
        /// </summary>
        public AttachmentListItem() :
            base(false, false)
        {
            _fileIcon = new LightImage(null, false);
            AddChildControl(_fileIcon);

            _fileNameLabel = new LightLabel(null, RenderUtils.Segoe10, RenderUtils.BlackColor, true);
            _fileNameLabel.HoverFont = RenderUtils.Segoe10Underline;
            _fileNameLabel.Click += OnFileNameClick;
            AddChildControl(_fileNameLabel);
            _fileSizeLabel = new LightLabel(null, RenderUtils.Segoe10, RenderUtils.BlackColor, false);
            AddChildControl(_fileSizeLabel);

            _uploadLabel = new LightLabel(OStrings.O_Attachment_UploadForm_Upload, RenderUtils.Segoe10, RenderUtils.LinkBlueColor, true);
            _uploadLabel.HoverFont = RenderUtils.Segoe10Underline;
            _uploadLabel.Click += OnUploadClick;
            AddChildControl(_uploadLabel);
            // Any ampersand is stripped from the shared Cancel text so it is not drawn as a
            // literal character.
            _cancelUploadLabel = new LightLabel(GStrings.G_Cancel.Replace("&", string.Empty), RenderUtils.Segoe10, RenderUtils.LinkBlueColor, true);
            _cancelUploadLabel.HoverFont = RenderUtils.Segoe10Underline;
            _cancelUploadLabel.Visible = false;
            _cancelUploadLabel.Click += OnCancelUploadClick;
            AddChildControl(_cancelUploadLabel);

            _uploadSuccessLabel = new LightLabel(OStrings.O_Attachment_UploadForm_Uploaded, RenderUtils.Segoe10, Color.Green, false);
            _uploadSuccessLabel.Visible = false;
            AddChildControl(_uploadSuccessLabel);

            _uploadStatusLabel = new LightLabel(null, RenderUtils.Segoe9, RenderUtils.BlackColor, false);
            _uploadStatusLabel.Visible = false;
            AddChildControl(_uploadStatusLabel);
        }

        /// <summary>
        /// X position of the size column after layout; AttachmentsList aligns its size header with
        /// the first row's value.
        /// </summary>
        public int FileSizeOffset
        {
            get
            {
                return _fileSizeLabel.Left;
            }
        }

        /// <summary>
        /// True from a successful Upload start until the completion callback hides the Cancel
        /// label.
        /// </summary>
        public bool UploadInProgress
        {
            get { return _cancelUploadLabel.Visible; }
        }

        /// <summary>
        /// Name and temp path must be non-empty. The icon comes from the name's extension, and the
        /// size comes from the handler created for the temp path.
        /// </summary>
        public void SetAttachment(string name, string tempPath, [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "2", Justification = "uploadData is checked for null")] PublishData uploadData)
        {
            ArgChecker.AssertArgNotNullOrEmpty(name, "name");
            ArgChecker.AssertArgNotNullOrEmpty(tempPath, "tempPath");

            _name = name;
            _uploadData = uploadData;
            _uploadHandler = new UploadAttachmentsHandler(tempPath, OnUploadProgressUpdateCallback, OnUploadCompleteCallback);

            _fileIcon.ImagePart = ExtensionsImages.GetImagePart(CommonUtils.GetFileExtension(name));
            _fileNameLabel.Text = name;
            _fileSizeLabel.Text = CommonUiUtils.GetNiceSizeString(_uploadHandler.Size);
        }

        private void OnFileNameClick(LightComponent control, LightMouseEventArgs e)
        {
            // Tag holds the uri only after a successful upload, so earlier clicks do nothing.
            string uri = control.Tag as string;
            if (!string.IsNullOrEmpty(uri))
            {
                Process.Start(uri);
            }
        }

        private void OnUploadClick(LightComponent control, LightMouseEventArgs e)
        {
            // Title is set right before each upload because the PublishData object is shared among
            // rows.
            _uploadData.Title = _name;
            // The UI switches to the in-progress state only if Upload returns true; otherwise the
            // row stays unchanged.
            if (_uploadHandler.Upload(_uploadData))
            {
                _uploadLabel.Visible = false;
                _cancelUploadLabel.Visible = true;
                _cancelUploadLabel.Enabled = true;

                // Resets to 0% in black, which clears any dark red error text from an earlier
                // failure.
                _uploadStatusLabel.Text = string.Format(OStrings.O_Attachment_UploadForm_UploadProgress, 0);
                _uploadStatusLabel.Color = RenderUtils.BlackColor;
                _uploadStatusLabel.Visible = true;
                InvalidateLayout();
            }
        }

        private void OnCancelUploadClick(LightComponent control, LightMouseEventArgs e)
        {
            // Disabling prevents repeated cancels. The label stays visible until the completion
            // callback reports the cancel.
            _cancelUploadLabel.Enabled = false;
            _uploadHandler.Cancel();
            InvalidateUi(false);
        }
        private void OnUploadProgressUpdateCallback()
        {
            // UploadProgress is a fraction; for example 0.437 becomes 43.7 and is shown as "44" by
            // the N0 format.
            _uploadStatusLabel.Text = string.Format(OStrings.O_Attachment_UploadForm_UploadProgress, ((100.0 * _uploadHandler.UploadProgress).ToString("N0")));
            InvalidateLayout();
        }

        private void OnUploadCompleteCallback(bool canceled, string uri, Exception exception)
        {
            // Hiding Cancel in every outcome is what ends UploadInProgress.
            _cancelUploadLabel.Visible = false;
            if (canceled)
            {
                _uploadLabel.Visible = true;
                _uploadStatusLabel.Visible = false;
            }
            else if (exception == null)
            {
                _uploadLabel.Visible = false;
                _uploadStatusLabel.Visible = false;
                _uploadSuccessLabel.Visible = true;
                _fileNameLabel.Tag = uri;
                _fileNameLabel.HandleMouse = true;
                _fileNameLabel.Color = RenderUtils.LinkBlueColor;
            }
            else
            {
                // The error text stays visible in dark red, so Layout keeps the taller height, and
                // Upload reappears for a retry.
                _uploadStatusLabel.Text = GetErrorString(exception);
                _uploadStatusLabel.Color = Color.DarkRed;
                _uploadLabel.Visible = true;
            }
            InvalidateLayout();
        }

        /// <summary>
        /// Connection and credential failures share one message, server exceptions show their error
        /// code, and anything else gets the generic report-issue text.
        /// </summary>
        private static string GetErrorString(Exception ex)
        {
            if (ex is DisconnectedServerException || ex is CredentialsNotValidException)
            {
                return GStrings.G_NoConnectionToServer;
            }
            if (ex is MinevioServerException)
            {
                return string.Format(OStrings.O_Attachment_UploadForm_UploadFailed, ((MinevioServerException)ex).ErrorCode);
            }
            return GStrings.PublishCommon_UnknownErrorPleaseReportIssue;
        }

        protected override void PaintBackground(Graphics g, Rectangle clipRectangle)
        {
            // Separator line along the bottom edge of each row.
            g.DrawLine(RenderUtils.BorderPen, 0, BottomDeepScroll - 1, Width, BottomDeepScroll - 1);
            // The progress bar is drawn only while the fraction is strictly between 0 and 1. With
            // Width 400 and progress 0.25, the bar is 100 px wide and 6 scaled px tall.
            if (UploadInProgress && _uploadHandler.UploadProgress > 0 && _uploadHandler.UploadProgress < 1)
            {
                int height = HiDpiUtils.ScaleValue(6);
                g.FillRectangle(
                    Brushes.PaleGreen,
                    0,
                    BottomDeepScroll - height - 1,
                    Width * (float)_uploadHandler.UploadProgress,
                    height);
            }
        }

        protected override void Layout()
        {
            // Column edges sit at 55% and 75% of the width; a 400 px row gives 220 and 300.
            int fileColumnWidth = (int)(0.55 * Width);
            int uploadColumnWidth = (int)(0.75 * Width);

            _fileIcon.Location = HiDpiUtils.ScaleValue(new Point(8, 11));

            _fileNameLabel.Location = new Point(_fileIcon.Right + HiDpiUtils.ScaleValue(4), _fileIcon.Top);
            _fileNameLabel.MaxWidth = fileColumnWidth - _fileNameLabel.Left;
            _fileNameLabel.PerformLayout();
            // The icon is re-centered vertically once the name label's real height is known.
            _fileIcon.Top = _fileNameLabel.Top + (_fileNameLabel.Height - _fileIcon.Height) / 2;

            _fileSizeLabel.Location = new Point(fileColumnWidth, _fileNameLabel.Top);
            _fileSizeLabel.MaxWidth = uploadColumnWidth - fileColumnWidth;
            _fileSizeLabel.PerformLayout();

            _uploadLabel.Location = new Point(uploadColumnWidth, _fileNameLabel.Top);
            _uploadLabel.MaxWidth = Width - uploadColumnWidth;
            _uploadLabel.PerformLayout();

            _cancelUploadLabel.Location = _uploadLabel.Location;
            _cancelUploadLabel.MaxWidth = Width - uploadColumnWidth;
            _cancelUploadLabel.PerformLayout();

            _uploadSuccessLabel.Location = _uploadLabel.Location;
            _uploadSuccessLabel.MaxWidth = Width - uploadColumnWidth;
            _uploadSuccessLabel.PerformLayout();

            _uploadStatusLabel.MaxWidth = Width - 2 * _fileIcon.Left;
            _uploadStatusLabel.PerformLayout();
            _uploadStatusLabel.Top = _fileNameLabel.Bottom + HiDpiUtils.ScaleValue(4);
            // The status line is centered horizontally under the name.
            _uploadStatusLabel.Left = (Width - _uploadStatusLabel.Width) / 2;

            // Uses the widest of the three action labels plus a scaled margin. With Width 400 and
            // widest 60, actionWidth is 73, and the left edge becomes max(300, 327) = 327.
            int actionWidth = Math.Max(Math.Max(_uploadLabel.Width, _cancelUploadLabel.Width), _uploadSuccessLabel.Width) + HiDpiUtils.ScaleValue(13);
            _uploadLabel.Left = _cancelUploadLabel.Left = _uploadSuccessLabel.Left = Math.Max(_uploadLabel.Left, Width - actionWidth);

            // The height includes the status line only while it is visible.
            Height = _uploadStatusLabel.Visible ? _uploadStatusLabel.Bottom + 2 : _fileNameLabel.Bottom + HiDpiUtils.ScaleValue(12);
        }

        protected override void Disposed()
        {
            // The upload handler is disposed before the base control.
            _uploadHandler.SafeDispose();
            base.Disposed();
        }
    }
}
