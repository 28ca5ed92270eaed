namespace EltaRel.UI.Attachments
{
	partial class UploadAttachmentsForm
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._cancelButton = new System.Windows.Forms.Button();
			this._attachmentsList = new EltaRel.UI.Attachments.AttachmentsListControl();
			this.SuspendLayout();
			// 
			// _cancelButton
			// 
			this._cancelButton.Anchor = System.Windows.Forms.AnchorStyles.None;
			this._cancelButton.AutoSize = true;
			this._cancelButton.Location = new System.Drawing.Point(444, 311);
			this._cancelButton.Name = "_cancelButton";
			this._cancelButton.Size = new System.Drawing.Size(68, 26);
			this._cancelButton.TabIndex = 0;
			this._cancelButton.Text = "Cancel";
			this._cancelButton.UseVisualStyleBackColor = true;
			this._cancelButton.Click += new System.EventHandler(this.OnCancelButtonClick);
			// 
			// _attachmentsList
			// 
			this._attachmentsList.Location = new System.Drawing.Point(12, 42);
			this._attachmentsList.Name = "_attachmentsList";
			this._attachmentsList.ScrollAlwaysVisible = true;
			this._attachmentsList.ScrollClientHeight = 0;
			this._attachmentsList.ScrollValue = 0;
			this._attachmentsList.ScrollVisible = false;
			this._attachmentsList.Size = new System.Drawing.Size(499, 263);
			this._attachmentsList.TabIndex = 1;
			this._attachmentsList.Text = "attachmentsListControl1";
			// 
			// UploadAttachmentsForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(523, 347);
			this.Controls.Add(this._attachmentsList);
			this.Controls.Add(this._cancelButton);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.MinimumSize = new System.Drawing.Size(350, 250);
			this.Name = "UploadAttachmentsForm";
			this.Text = "Upload Attachments";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.CancelButton = this._cancelButton;
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.Button _cancelButton;
		private AttachmentsListControl _attachmentsList;
	}
}
