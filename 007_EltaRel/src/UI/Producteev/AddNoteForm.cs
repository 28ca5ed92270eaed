/*
 * Lets the user write a note for one task and attach files, then posts the note through the
 * provider's note service. Each chosen file starts uploading at once through the provider's file
 * service. The returned JSON is kept in the file item's Tag. The number of pending uploads and the
 * message text together decide whether Send is enabled. Sending reads the file ids back from those
 * Tags and creates the note synchronously behind a cancelable wait form. Closing without sending
 * asks for confirmation when there is content, then deletes uploaded files or cancels pending
 * uploads; the host client's closing event goes through the same check.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using CommonUI;
using CommonUI.LightUi;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Strings;
using SolvaTra.Providers.Producteev;
using HiDpiUtils = CommonUI.HiDpiUtils;
using MessageBox = CommonUI.MessageBox;

namespace EltaRel.UI.Producteev
{
   [DesignerCategory("")]
   public sealed class AddNoteForm : Form
   {
      private static readonly ILog _log = LogManager.GetLogger( System.Reflection.MethodBase.GetCurrentMethod().DeclaringType );

      private readonly ProducteevProvider _provider;
      private readonly string _taskId;

      private readonly Button _sendButton;
      private readonly Button _cancelButton;

      private readonly LightLabel _messageLabel;
      private readonly TextBox _messageTextBox;

      private readonly UploadFilesPanel _uploadFilesPanel;

      private readonly Button _uploadFileButton;
      
      private readonly ToolTip _tooltip;

      /// <summary>
      /// Incremented when an upload starts and decremented in its completion callback; Send stays
      /// disabled while this is above zero.
      /// </summary>
      private int _uploadingAttachmentsCount;

      /// <summary>
      /// Set when the user already confirmed discarding during a host client close.
      /// </summary>
      private bool _discardConfirmed;

      public AddNoteForm( ProducteevProvider provider, string taskId, string taskTitle )
      {
         SolvaTra.Common.Utilities.ArgChecker.AssertArgNotNull( provider, "provider" );
         SolvaTra.Common.Utilities.ArgChecker.AssertArgNotNull( taskId, "taskId" );

         this._provider = provider;
         this._taskId = taskId;

         this.DoubleBuffered = true;

         this._tooltip = new ToolTip();

         this.SuspendLayout();
         
         this._messageLabel = new LightLabel( this, OStrings.O_Post_DirectMessage_Form_Message_Label, RenderUtils.Segoe8 );

         this._messageTextBox = new TextBox();
         this._messageTextBox.Multiline = true;
         this._messageTextBox.AcceptsReturn = true;
         this._messageTextBox.ScrollBars = ScrollBars.Vertical;
         this.Controls.Add( this._messageTextBox );

         this._sendButton = new Button();
         this._sendButton.AutoSize = true;
         this._sendButton.Text = OStrings.P_AddNoteForm_SendButton;
         this.Controls.Add( this._sendButton );

         this._cancelButton = new Button();
         this._cancelButton.AutoSize = true;
         this._cancelButton.DialogResult = DialogResult.Cancel;
         this._cancelButton.Text = SolvaTra.Common.Strings.GStrings.G_Cancel;
         this.Controls.Add( this._cancelButton );

         this._uploadFileButton = new Button();
         this._uploadFileButton.BackgroundImage = Properties.CachedResources.Bars_AttachFromMinevio_16;
         this._uploadFileButton.BackgroundImageLayout = ImageLayout.Zoom;
         // Square button sized to the cancel button's height so it lines up with the bottom row of
         // buttons.
         this._uploadFileButton.Size = new Size( this._cancelButton.Height, this._cancelButton.Height );
         this._tooltip.SetToolTip( this._uploadFileButton, OStrings.P_AddNoteForm_UploadFileButton_Tooltip );
         this.Controls.Add( this._uploadFileButton );

         this._uploadFilesPanel = new UploadFilesPanel();
         this.Controls.Add( this._uploadFilesPanel );

         // Sizes and offsets in this form are scaled explicitly with HiDpiUtils.ScaleValue, so
         // WinForms auto scaling is turned off.
         this.AutoScaleMode = AutoScaleMode.None;

         this.Text = string.Format( OStrings.P_AddNoteForm_Title, taskTitle );
         this.MinimumSize = HiDpiUtils.ScaleValue( new Size( 300, 200 ) );
         this.Size = HiDpiUtils.ScaleValue( new Size( 450, 300 ) );
         this.MaximizeBox = false;
         this.Icon = Properties.CachedResources.Icon_Producteev;
         this.Font = RenderUtils.Segoe8;

         this.ResumeLayout();
         this.PerformLayout();

         this._messageTextBox.TextChanged += ( sender, args ) => this.UpdateSendButtonState();

         this._uploadFileButton.Click += this.OnUploadFileButtonClick;
         this._sendButton.Click += this.OnSendButtonClicked;
         this._cancelButton.Click += this.OnCancelButtonClick;
         // Lets this form veto or follow a host client close; the matching unsubscribe is in
         // Dispose.
         SolvaTra.Outlook.Common.OutlookContext.Context.GetEventHolder<OutlookClosingEventArgs>().Event += this.OnOutlookClosingEvent;

         // The text box starts empty, so Send starts disabled.
         this.UpdateSendButtonState();
      }

      protected override void Dispose( bool disposing )
      {
         ( this._tooltip ).SafeDispose();

         SolvaTra.Outlook.Common.OutlookContext.Context.GetEventHolder<OutlookClosingEventArgs>().Event -= this.OnOutlookClosingEvent;

         base.Dispose( disposing );
      }

      protected override void OnLayout( LayoutEventArgs args )
      {
         base.OnLayout( args );

         // Controls are placed even when minimized; only the height correction below is skipped.
         var messageLabelHeight = this.LayoutControls();

         if ( this.WindowState == FormWindowState.Minimized )
         {
            return;
         }

         this.SuspendLayout();

         // Target text box height is four lines of its font, truncated before multiplying: a font
         // height of 13.3 gives 13 * 4 = 52 before scaling.
         var desiredMessageLabelHeight = HiDpiUtils.ScaleValue( (int)this._messageTextBox.Font.GetHeight() * 4 );
         // A text box shorter than the target grows the form by the difference and pins the
         // minimum height there (box 40, target 52, form 300 gives form 312, minimum 312).
         // Otherwise the minimum height lets the box shrink to exactly the target (form 300, box
         // 80 gives minimum 272).
         if ( messageLabelHeight < desiredMessageLabelHeight )
         {
            this.Height += desiredMessageLabelHeight - messageLabelHeight;
            this.MinimumSize = new Size( this.MinimumSize.Width, this.Height );
            this.LayoutControls();
         }
         else
         {
            this.MinimumSize = new Size( this.MinimumSize.Width, this.Height - messageLabelHeight + desiredMessageLabelHeight );
         }

         this.ResumeLayout();
         this.Invalidate();
      }

      protected override void OnPaintBackground( PaintEventArgs e )
      {
         base.OnPaintBackground( e );

         // The border is drawn one pixel outside the panel's bounds, which is why LayoutControls
         // insets the panel by xSmallMargin.
         if ( this._uploadFilesPanel.FilesCount > 0 )
         {
            e.Graphics.DrawRectangle( Pens.DarkGray, this._uploadFilesPanel.Left - 1, this._uploadFilesPanel.Top - 1, this._uploadFilesPanel.Width + 1, this._uploadFilesPanel.Height + 1 );
         }
      }

      /// <summary>
      /// Places controls from the bottom up: buttons at the bottom, file panel above them, and the
      /// text box filling the space between label and panel. It returns the text box height so
      /// OnLayout can compare it with the desired height.
      /// </summary>
      private int LayoutControls()
      {
         this._messageLabel.Top = HiDpiUtils.ScaleValue( 7 );
         this._messageLabel.Left = HiDpiUtils.ScaleValue( 6 );

         var rightMargin = HiDpiUtils.ScaleValue( 6 );

         var labelsWidth = this.ClientRectangle.Width - this._messageLabel.Left - rightMargin;

         this._cancelButton.Top = this.ClientRectangle.Height - this._cancelButton.Height - HiDpiUtils.ScaleValue( 7 );
         this._cancelButton.Left = this.ClientRectangle.Width - rightMargin - this._cancelButton.Width;

         this._sendButton.Top = this._cancelButton.Top;
         this._sendButton.Left = this._cancelButton.Left - this._sendButton.Width - HiDpiUtils.ScaleValue( 11 );

         this._uploadFileButton.Top = this._cancelButton.Top;
         this._uploadFileButton.Left = this._messageLabel.Left;

         // A workaround to nice drawing the border.
         var xSmallMargin = 1;

         this._uploadFilesPanel.Top = this._cancelButton.Top - this._uploadFilesPanel.Height - HiDpiUtils.ScaleValue( 3 ) + xSmallMargin;
         this._uploadFilesPanel.Left = this._messageLabel.Left + xSmallMargin;
         this._uploadFilesPanel.Width = labelsWidth - xSmallMargin * 2;
         this._uploadFilesPanel.PerformLayout();

         this._messageTextBox.Top = this._messageLabel.BottomDeep + HiDpiUtils.ScaleValue( 3 ) + xSmallMargin;
         this._messageTextBox.Left = this._messageLabel.Left;
         this._messageTextBox.Width = labelsWidth;
         // The text box ends 7 scaled pixels above the file panel, or above the buttons when the
         // panel has zero height. For example, panel top 230 and box top 30 at 100% scale give
         // height 193.
         var height = ( this._uploadFilesPanel.Height > 0 ? this._uploadFilesPanel.Top : this._cancelButton.Top ) - HiDpiUtils.ScaleValue( 7 ) - this._messageTextBox.Top;
         this._messageTextBox.Height = height;

         return height;
      }

      protected override void OnClosing( CancelEventArgs e )
      {
         // Only a successful send closes with OK; that path skips the question and keeps the
         // uploads, because the created note refers to their ids.
         if ( this.DialogResult != DialogResult.OK )
         {
            // After a confirmed host client close, the existing cancel value is kept so the user
            // is not asked twice.
            e.Cancel = this._discardConfirmed ? e.Cancel : this.CheckClosing( e.Cancel );
            if ( !e.Cancel )
            {
               // The user chose to discard, so each remote upload is deleted or each pending
               // upload is cancelled.
               foreach ( var item in this._uploadFilesPanel.Files )
               {
                  this.DeleteFile( item );
               }
            }
         }
      }

      /// <summary>
      /// Reuses the discard question; if the user agrees, the form closes with Cancel and OnClosing
      /// then cleans up without asking again. Declining sets e.Cancel and so vetoes the host close.
      /// </summary>
      private void OnOutlookClosingEvent( object sender, OutlookClosingEventArgs e )
      {
         e.Cancel = this.CheckClosing( e.Cancel );
         if ( !e.Cancel )
         {
            this._discardConfirmed = true;
            this.DialogResult = DialogResult.Cancel;
            this.Close();
         }
      }

      /// <summary>
      /// Returns the incoming cancel value unchanged when it is already true or when there is no
      /// non-whitespace text and no file. Otherwise it asks the user, and only the button mapped to
      /// DialogResult.None turns it into true.
      /// </summary>
      private bool CheckClosing( bool cancel )
      {
         if ( !cancel )
         {
            if ( !this._messageTextBox.Text.Trim().IsNullOrEmpty() || this._uploadFilesPanel.FilesCount > 0 )
            {
               this.BringToFront();

               var result = MessageBox.ShowQuestion( OStrings.P_AddNoteForm_AreYouSureMessage, new Dictionary<int, string> { 
                  { (int)DialogResult.OK, SolvaTra.Common.Strings.GStrings.G_Close }, 
                  { (int)DialogResult.None, SolvaTra.Common.Strings.GStrings.G_Cancel } } );

               if ( result == (int)DialogResult.None )
               {
                  cancel = true;
               }
            }
         }

         return cancel;
      }

      private void OnSendButtonClicked( object sender, EventArgs e ) => this.Send( this._messageTextBox.Text );

      /// <summary>
      /// The button also carries DialogResult.Cancel; either way, closing passes through OnClosing
      /// and its confirmation.
      /// </summary>
      private void OnCancelButtonClick( object sender, EventArgs e ) => this.Close();

      /// <summary>
      /// Each selected file gets its own OperationHandle and panel item and raises the pending
      /// count before its upload starts. The completion callback is marshalled back to the form,
      /// stores the returned JSON in the item's Tag, lowers the count and shows the result on the
      /// item.
      /// </summary>
      private void OnUploadFileButtonClick( object sender, EventArgs e )
      {
         var files = OpenFileDialog();
         if ( files == null )
         {
            return;
         }

         foreach ( var file in files )
         {
            var operationHandle = new OperationHandle();

            var item = this._uploadFilesPanel.AddItem( operationHandle, file );

            this._uploadingAttachmentsCount++;
            this.UpdateSendButtonState();

            item.RemoveClick += this.OnItemRemoved;

            this._provider.FileService.UploadFile( file, operationHandle, ( json, exception ) => SolvaTra.Common.Context.SolvaTraContext.Context.InvokeFormAsync( () =>
            {
               // The callback can arrive after the form has been closed and disposed; nothing is
               // touched then.
               if ( this.IsDisposed )
               {
                  return;
               }

               item.Tag = json;

               this._uploadingAttachmentsCount--;
               this.UpdateSendButtonState();

               item.UpdateCompleted( exception );
            } ) );
         }

         // New items grow the file panel, so the text box is laid out again.
         this.PerformLayout();
      }

      /// <summary>
      /// Returns null when the dialog is dismissed without OK.
      /// </summary>
      private static string[] OpenFileDialog()
      {
         string[] fileName = null;

         using ( var openFileDialog = new OpenFileDialog() )
         {
            openFileDialog.CheckFileExists = true;
            openFileDialog.Multiselect = true;
            openFileDialog.FileOk += OnFileOk;

            if ( openFileDialog.ShowDialog() == DialogResult.OK )
            {
               fileName = openFileDialog.FileNames;
            }
         }

         return fileName;
      }

      /// <summary>
      /// Rejects the whole selection if any existing file is over 15 MB; setting Cancel keeps the
      /// dialog open. For example, 16,000,000 bytes is about 15.26 MB and is rejected.
      /// </summary>
      private static void OnFileOk( object sender, CancelEventArgs args )
      {
         var fileNames = ( (OpenFileDialog)sender ).FileNames;

         var shouldCancel = false;

         foreach ( var file in fileNames )
         {
            if ( File.Exists( file ) && ( new FileInfo( file ).Length / 1024.0f / 1024.0f ) > 15)
            {
               shouldCancel = true;
               break;
            }
         }

         if ( shouldCancel )
         {
            MessageBox.ShowWarningOk( SolvaTra.Common.Strings.GStrings.MinevioPublishValidationError_FileSizeExceeded, "15,000" );
            args.Cancel = true;
         }
      }

      private void UpdateSendButtonState()
      {
         // Whitespace-only text counts as empty.
         this._sendButton.Enabled = this._uploadingAttachmentsCount == 0 && !this._messageTextBox.Text.Trim().IsNullOrEmpty();
      }

      /// <summary>
      /// Removing an item either deletes its uploaded file or cancels its pending upload, then
      /// re-lays out and repaints so the panel border matches.
      /// </summary>
      private void OnItemRemoved( UploadFileItem item )
      {
         this.DeleteFile( item );

         this.PerformLayout();
         this.Invalidate();
      }

      private void Send( string message )
      {
         if ( string.IsNullOrEmpty( message.Trim() ) )
         {
            return;
         }

         JsonObject note = null;
         var operationHandle = new OperationHandle();

         // Only items with a JSON Tag contribute ids; items still uploading or without returned
         // JSON are left out.
         var fileIds = this.GetUploadsFileIds();
         // The same operation handle goes to the wait form and to CreateNoteSync, so cancelling
         // the wait form can abort the request. The call returns the exception or null.
         var ex = WaitFormHandler.RunWithCancelableWaitForm( OStrings.P_AddNoteForm_SendingComment, () => { note = this._provider.NoteService.CreateNoteSync( this._taskId, message, fileIds, operationHandle ); }, operationHandle );
         if ( ex == null )
         {
            _log.Info( "Send note finished successfully." );

            // Publishes the task id and the new note's id, read from note["note"]["id"].
            SolvaTra.Outlook.Common.OutlookContext.Context.InvokeAsync( null, new ProducteevNotePostedSuccessfullyEventArgs( this._taskId, note[ "note" ].GetString( "id" ) ) );

            this.DialogResult = DialogResult.OK;
            this.Close();
         }
         else
         {
            _log.Error( "Error calling CreateNote", ex );

            // The form stays open on failure, so the user can send again.
            MessageBox.ShowErrorOk( string.Format( OStrings.P_AddNoteForm_SendCommentError, Environment.NewLine, ex.Message ) );
         }
      }

      private List<string> GetUploadsFileIds()
      {
         var result = new List<string>( this._uploadFilesPanel.FilesCount );
         foreach ( var file in this._uploadFilesPanel.Files )
         {
            var json = file.Tag as JsonObject;
            if ( json != null )
            {
               result.Add( json[ "file" ].GetString( "id" ) );
            }
         }

         return result;
      }

      /// <summary>
      /// Uploaded items (JSON in Tag) have their remote file deleted asynchronously, and a failure
      /// only gets logged. Items without JSON have their upload cancelled through the handle.
      /// </summary>
      private void DeleteFile( UploadFileItem item )
      {
         var json = item.Tag as JsonObject;
         if ( json != null )
         {
            try
            {
               var fileId = json[ "file" ].GetString( "id" );
               this._provider.FileService.DeleteFile( fileId, ex =>
               {
                  if ( ex != null )
                  {
                     _log.WarnFormatEx( "Failed deleting file from producteev {0}", ex, fileId );
                  }
               } );
            }
            catch ( Exception ex )
            {
               _log.ErrorFormatEx( "Failed deleting file from producteev {0}", ex, json );
            }
         }
         else
         {
            item.OperationHandle.Cancel();
         }
      }
   }
}
