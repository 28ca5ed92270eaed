/*
 * Shows one file upload as a fixed-layout row: icon, name, size, a status line, and a remove link
 * that appears once the upload has finished. The row listens to its operation handle's progress
 * events from construction until disposal. Each update goes through the application context's form
 * invoker to rewrite the status percentage, and the background paints a green progress bar.
 * UpdateCompleted stops the bar and shows either success or a message mapped from the exception. A
 * click on the remove link is forwarded as RemoveClick with the row itself.
 */
using System; using System.Drawing; using System.IO; using System.Net; using System.Windows.Forms; using CommonUI; using CommonUI.GalleryImages; using CommonUI.LightUi; using SolvaTra.Common.Context; using SolvaTra.Common.Exceptions; using SolvaTra.Common.Interfaces; using SolvaTra.Common.Strings; using SolvaTra.Common.Utilities; using SolvaTra.Outlook.Common.Strings; using SolvaTra.Providers.Producteev;

namespace EltaRel.UI.Producteev {
    public sealed class UploadFileItem : LightContainer {
        public UploadFileItem(Control parent, IOperationHandle operationHandle, string fileName, long fileSize) : base(parent, false, false) {
            _operationHandle = operationHandle;
            _fileIcon = new LightImage(ExtensionsImages.GetImagePart(CommonUtils.GetFileExtension(fileName)), false);
            AddChildControl(_fileIcon);
            _fileNameLabel = new LightLabel(fileName, RenderUtils.Segoe8, default(Color), false);
            AddChildControl(_fileNameLabel);
            _fileSizeLabel = new LightLabel(CommonUiUtils.GetNiceSizeString(fileSize), RenderUtils.Segoe8, default(Color), false);
            AddChildControl(_fileSizeLabel);
            _removeUploadLabel = new LightLabel(OStrings.UploadFileItem_RemoveLinkLabel, RenderUtils.Segoe8, RenderUtils.LinkBlueColor, true) {
                HoverFont = RenderUtils.Segoe8Underline,
                Visible = false
            };
            AddChildControl(_removeUploadLabel);
            _uploadStatusLabel = new LightLabel(string.Empty, RenderUtils.Segoe7, default(Color), false) {
                ShowTooltipOnTrimmedText = true
            };
            AddChildControl(_uploadStatusLabel);
            _removeUploadLabel.Click += OnRemoveClick;
            // Paired with the unsubscribe in Disposed.
            _operationHandle.ProgressUpdate += OnUploadProgressUpdate;
        }
        protected override void Disposed() {
            base.Disposed();
            _operationHandle.ProgressUpdate -= OnUploadProgressUpdate;
        }
        public event Action<UploadFileItem> RemoveClick;
        private readonly IOperationHandle _operationHandle;
        private readonly LightImage _fileIcon;
        private readonly LightLabel _fileNameLabel;
        private readonly LightLabel _fileSizeLabel;
        private readonly LightLabel _removeUploadLabel;
        private readonly LightLabel _uploadStatusLabel;
        /// <summary>
        /// Stops the progress bar and moves the status line closer to the bottom edge (2 instead of
        /// 7 scaled pixels).
        /// </summary>
        private bool _uploadCompleted;
        public IOperationHandle OperationHandle {
            get { return _operationHandle; }
        }
        /// <summary>
        /// A null exception means success and shows the completed text in green; otherwise the
        /// mapped error is shown in dark red.
        /// </summary>
        public void UpdateCompleted(Exception ex) {
            _removeUploadLabel.Visible = true;
            _uploadCompleted = true;
            if (ex != null) {
                _uploadStatusLabel.Text = GetErrorString(ex);
                _uploadStatusLabel.Color = Color.DarkRed;
            } else {
                _uploadStatusLabel.Text = OStrings.UploadFileItem_Status_Completed;
                _uploadStatusLabel.Color = Color.Green;
            }
            PerformLayout();
            InvalidateUi(true);
        }
        protected override void Layout() {
            // The name column may extend to 55% of the width and the size column to 75%. At Width
            // 400 the name ends by 220 and the size gets 300 − 220 = 80.
            var fileNameMaxWidth = (int)(0.55f * Width);
            var fileSizeMaxWidth = (int)(0.75f * Width);
            // The 4 px lift leaves room below for the status line.
            _fileIcon.Top = (Height - _fileIcon.Height) / 2 - 4;
            _fileIcon.Left = HiDpiUtils.ScaleValue(8);
            _fileNameLabel.Top = (Height - _fileNameLabel.Height) / 2 - 4;
            _fileNameLabel.Left = _fileIcon.Right + HiDpiUtils.ScaleValue(4);
            _fileNameLabel.MaxWidth = fileNameMaxWidth - _fileNameLabel.Left;
            _fileNameLabel.PerformLayout();
            _fileSizeLabel.Top = _fileNameLabel.Top;
            _fileSizeLabel.Left = _fileNameLabel.Right + HiDpiUtils.ScaleValue(4);
            _fileSizeLabel.MaxWidth = fileSizeMaxWidth - fileNameMaxWidth;
            _fileSizeLabel.PerformLayout();
            _removeUploadLabel.Top = _fileNameLabel.Top;
            // Right-aligns the remove link using the same margin as the icon's left offset.
            _removeUploadLabel.Left = Width - _fileIcon.Left - _removeUploadLabel.Width;
            _uploadStatusLabel.Top = Height - _uploadStatusLabel.Height - HiDpiUtils.ScaleValue(_uploadCompleted ? 2 : 7);
            _uploadStatusLabel.MaxWidth = Width - 2 * _fileIcon.Left;
            _uploadStatusLabel.PerformLayout();
            // Centred only after PerformLayout, once the trimmed width is known.
            _uploadStatusLabel.Left = (Width - _uploadStatusLabel.Width) / 2;
        }
        protected override void PaintBackground(Graphics g, Rectangle clipRectangle) {
            if (_operationHandle.Progress > 0 && !_uploadCompleted) {
                var progressHeight = HiDpiUtils.ScaleValue(6);
                // Drawn only while progress is positive and not completed. The width is Width ×
                // progress − 4, so Width 300 at progress 0.5 gives a 146 px bar starting 2 px in.
                g.FillRectangle(Brushes.PaleGreen, LeftDeep + 2, BottomDeepScroll - progressHeight - 1, Width * (float)_operationHandle.Progress - 4, progressHeight - 1);
            }
        }
        private void OnRemoveClick(LightComponent control, LightMouseEventArgs args) {
            if (RemoveClick != null)
                RemoveClick(this);
        }
        private void OnUploadProgressUpdate(double progress) {
            // Label changes go through InvokeForm. N0 rounds the percentage, so 0.374 shows as 37.
            SolvaTraContext.Context.InvokeForm(() => {
                _uploadStatusLabel.Text = string.Format(OStrings.O_Attachment_UploadForm_UploadProgress, (100 * progress).ToString("N0"));
                PerformLayout();
                InvalidateUi(true);
            });
        }
        private static string GetErrorString(Exception ex) {
            // Both connection and credential failures map to the no-connection text.
            if (ex is DisconnectedServerException || ex is CredentialsNotValidException)
                return GStrings.G_NoConnectionToServer;
            if (ex is ProducteevServerException)
                return string.Format(OStrings.UploadFileItem_Status_ServerError, ((ProducteevServerException)ex).ErrorCode);
            // For HTTP protocol errors, the numeric status code (for example 404) from the
            // attached response fills the server-error text.
            if (ex is WebException && ((WebException)ex).Status == WebExceptionStatus.ProtocolError)
                return string.Format(OStrings.UploadFileItem_Status_ServerError, (int)((HttpWebResponse)((WebException)ex).Response).StatusCode);
            return GStrings.PublishCommon_UnknownErrorPleaseReportIssue;
        }
    }
}
