/*
 * Runs an attachment upload in three steps. First it shows the publish dialog and copies the
 * user's choices back into the caller's PublishData. Each publish attempt is validated against the
 * service behind a modal wait form. After that the document upload is started with an
 * OperationHandle that reports progress. Progress and the final outcome reach the caller only
 * through the two callbacks given to the constructor, and Dispose clears both callbacks so that
 * late notifications are not delivered.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using CommonUI;
using CommonUI.Files;
using SolvaTra.Common;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects.Documents;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common.Strings;
using Control = System.Windows.Forms.Control;
using EventArgs = System.EventArgs;
using Exception = System.Exception;
using MessageBoxButtons = System.Windows.Forms.MessageBoxButtons;

namespace EltaRel.Components.Attachments
{
	internal sealed class UploadAttachmentsHandler : IDisposable
	{
		private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private readonly FileInfo _attachmentFile;
		public Action _progressCallback;
		public Action<bool /*canceled*/, string /*uri*/, Exception> _completeCallback;
		private OperationHandle _operationHandle;

		public UploadAttachmentsHandler(string filePath, Action progressCallback, Action<bool /*canceled*/, string /*uri*/, Exception> completeCallback)
		{
			ArgChecker.AssertArgNotNullOrEmpty(filePath, "filePath");
			ArgChecker.AssertArgNotNull(progressCallback, "progressCallback");
			ArgChecker.AssertArgNotNull(completeCallback, "completeCallback");

			_attachmentFile = new FileInfo(filePath);
			_progressCallback = progressCallback;
			_completeCallback = completeCallback;
		}

		#region Public props

		public long Size
		{
			// FileInfo.Length throws if the file does not exist when it is first read.
			get { return _attachmentFile.Length; }
		}

		public double UploadProgress
		{
			// Zero before an upload has been started or after a canceled upload has completed.
			get { return _operationHandle == null ? 0 : _operationHandle.Progress; }
		}

		#endregion

		#region Public methods

		/// <summary>
		/// Start uploading attachment. It is a blocking function.
		/// </summary>
		public bool Upload(PublishData uploadData)
		{
			using (NDC.Push("UploadAttachment"))
			using (var odc = new ODC("UploadAttachment"))
			{
				using (var dlg = new PublishNewForm(false, false, null, uploadData, null))
				{
					// Set the form's ui according to the upload type.
					dlg.Text = OStrings.O_Attachment_UploadForm_Title2;
					dlg.ButtonText = OStrings.O_Attachment_UploadForm_Upload;
					dlg.ValidatePublish += ValidateBeforeUpload;

					if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
					{
						_log.Info("Upload canceled from dialog.");
						return false;
					}

					_log.Debug("Get upload data from form...");
					var data = dlg.GetPublishData();

					// The form's values are written back into the caller's object so the caller
					// sees what the user chose.
					uploadData.ProviderId = data.ProviderId;
					uploadData.CollaborationInfo = data.CollaborationInfo;
					uploadData.Categories = data.Categories;
					uploadData.TextWithAtMentions = data.TextWithAtMentions;
					uploadData.Description = data.Description;
					uploadData.Tags = data.Tags;

					_log.InfoFormat("Upload file... [{0}] [{1}]", data.Title, data.CollaborationInfo);
					// odc.Successful only reports that the upload was started without an
					// exception; the actual result arrives later through UploadCallback.
					odc.Successful = Upload(dlg.SelectedProvider, data);
					return odc.Successful;
				}
			}
		}

		public void Cancel()
		{
			// Copy lamda safe the handler for notification.
			var handle = _operationHandle;

			if (handle != null)
			{
				handle.Cancel();
				handle.ProgressUpdate -= OnUploadProgressUpdate;
			}
		}

		public void Dispose()
		{
			// Callbacks are cleared after canceling, so a completion that arrives later finds a
			// null callback and is ignored.
			Cancel();
			_progressCallback = null;
			_completeCallback = null;
		}

		#endregion

		#region Private methods

		private void ValidateBeforeUpload(PublishValidationArgs args)
		{
			var provider = args.Provider;
			var publishData = args.PublishData;
			var operationHandle = new OperationHandle();

			// Show the validation progress bar.
			using (var validationWaitForm = new WaitForm(GStrings.PublishForm_ValidationWaitForm, CommonUiUtils.GetProductName(), WaitDialogStyleTypes.ProgressBar, operationHandle))
			{
				// Validation starts only once the wait form has loaded. Its callback fills in the
				// args and closes the form on the form's thread, which ends the ShowDialog call
				// below.
				validationWaitForm.Load += (o, e) =>
				{
					provider.FileService.ValidateBeforePublish(_attachmentFile.FullName, publishData.Title, publishData.CollaborationInfo, publishData.Tags,
						publishData.CategoriesIds, operationHandle, (validationResult, ex) =>
						{
							// Set error member.
							args.Error = ex;
							args.ServerValidationResult = validationResult;
							// A null result counts as a failed validation.
							args.ValidationPassed = validationResult != null && validationResult.IsValid;

							if (validationWaitForm.IsDisposed == false)
							{
								CommonUiUtils.InvokeActionAsync(validationWaitForm, validationWaitForm.Close);
							}
						});
				};
				validationWaitForm.ShowDialog();

				// Reflects a cancel made on the shared OperationHandle while the wait form was
				// showing.
				args.Canceled = operationHandle.IsCanceled;
			}
		}

		private bool Upload(IMinevioServiceProvider provider, PublishData publishData)
		{
			try
			{
				_operationHandle = new OperationHandle();
				_operationHandle.ProgressUpdate += OnUploadProgressUpdate;

				_log.InfoFormat("Start uploading file... [{0}] [{1}]", publishData.Title, _attachmentFile.FullName);
				provider.FileService.PublishDocument(_attachmentFile.FullName, Guid.NewGuid().ToString("N"), publishData.Title, publishData.CollaborationInfo,
					 publishData.Description, publishData.Tags, publishData.CategoriesIds, false, _operationHandle, UploadCallback);
				
				// Reached only when PublishDocument returns without throwing; any exception shows
				// an error box and returns false instead.
				AnalyticsUtils.SetFlag(AnalyticsState.UploadedAttachment);
				return true;
			}
			catch (Exception ex)
			{
				_log.ErrorFormatEx("Failed upload file to server [{0}]", ex, publishData.Title);
				MessageBox.ShowError(GStrings.PublishCommon_UnknownErrorPleaseReportIssue, new Dictionary<int, string>() { { 0, GStrings.G_Ok } });
				return false;
			}
		}

		private void UploadCallback(MinevioDocumentMetadata metadata, OnlineCollaborators onlineCollaborators, Exception ex)
		{
			// Local copies keep the values fixed even if Cancel or Dispose changes the fields
			// while this callback runs.
			var operationHandle = _operationHandle;
			var completeCallback = _completeCallback;

			// Since we have issue removing the callback in POM we need to verify that the user canceled the upload.
			// Assuming that when we have _operationHandle with completeCallback that mean that we can call the callback.
			if (_operationHandle != null && completeCallback != null)
			{
				operationHandle.ProgressUpdate -= OnUploadProgressUpdate;

				// The Uri is null when the service returned no metadata, such as after a failure
				// or a cancel.
				completeCallback(operationHandle.IsCanceled, metadata == null ? null : metadata.Uri, ex);

				// In case the item wasn't uploaded, dispose the operation handler.
				// In case the item was uploaded, we need to keep the handler until the private message related to the same attachment will be sent.
				if (operationHandle.IsCanceled)
				{
					_operationHandle = null;
				}
			}
		}

		private void OnUploadProgressUpdate(double ratio)
		{
			// Copied to a local so a concurrent Dispose that nulls the field cannot take effect
			// between the check and the call.
			var progressCallback = _progressCallback;

			if (progressCallback != null)
				progressCallback();
		}

		#endregion
	}
}
