using SolvaTra.Common.Strings;

namespace EltaRel.Components.Options
{
    partial class OptionsGeneralControl
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this._indexingGroup = new System.Windows.Forms.GroupBox();
            this._disableOnlineExchangeIndexCheckBox = new System.Windows.Forms.CheckBox();
            this._enableDisableSuperSearchButton = new System.Windows.Forms.Button();
            this._reindexButton = new System.Windows.Forms.Button();
            this._indexStatusLbl = new System.Windows.Forms.Label();
            this._IndexingStatus = new System.Windows.Forms.Label();
            this._disableStreamsFeatureCheckBox = new System.Windows.Forms.CheckBox();
            this._disableAddinButton = new System.Windows.Forms.Button();
            this._generalGroupBox = new System.Windows.Forms.GroupBox();
            this._minevioRibbonGroupPosEndcheckBox = new System.Windows.Forms.CheckBox();
            this._disableNotificationMailsBrowserCheckBox = new System.Windows.Forms.CheckBox();
            this._indexingGroup.SuspendLayout();
            this._generalGroupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // _indexingGroup
            // 
            this._indexingGroup.Controls.Add(this._disableOnlineExchangeIndexCheckBox);
            this._indexingGroup.Controls.Add(this._enableDisableSuperSearchButton);
            this._indexingGroup.Controls.Add(this._reindexButton);
            this._indexingGroup.Controls.Add(this._indexStatusLbl);
            this._indexingGroup.Controls.Add(this._IndexingStatus);
            this._indexingGroup.Dock = System.Windows.Forms.DockStyle.Top;
            this._indexingGroup.Location = new System.Drawing.Point(3, 3);
            this._indexingGroup.Name = "_indexingGroup";
            this._indexingGroup.Size = new System.Drawing.Size(348, 71);
            this._indexingGroup.TabIndex = 2;
            this._indexingGroup.TabStop = false;
            this._indexingGroup.Text = "Super Search";
            // 
            // _disableOnlineExchangeIndexCheckBox
            // 
            this._disableOnlineExchangeIndexCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._disableOnlineExchangeIndexCheckBox.AutoSize = true;
            this._disableOnlineExchangeIndexCheckBox.Location = new System.Drawing.Point(9, 48);
            this._disableOnlineExchangeIndexCheckBox.Name = "_disableOnlineExchangeIndexCheckBox";
            this._disableOnlineExchangeIndexCheckBox.Size = new System.Drawing.Size(189, 17);
            this._disableOnlineExchangeIndexCheckBox.TabIndex = 3;
            this._disableOnlineExchangeIndexCheckBox.Text = "Don\'t index non cached exchange";
            this._disableOnlineExchangeIndexCheckBox.UseVisualStyleBackColor = true;
            // 
            // _enableDisableSuperSearchButton
            // 
            this._enableDisableSuperSearchButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._enableDisableSuperSearchButton.AutoSize = true;
            this._enableDisableSuperSearchButton.Location = new System.Drawing.Point(267, 42);
            this._enableDisableSuperSearchButton.Name = "_enableDisableSuperSearchButton";
            this._enableDisableSuperSearchButton.Size = new System.Drawing.Size(75, 24);
            this._enableDisableSuperSearchButton.TabIndex = 2;
            this._enableDisableSuperSearchButton.Text = "Enable";
            this._enableDisableSuperSearchButton.UseVisualStyleBackColor = true;
            this._enableDisableSuperSearchButton.Click += new System.EventHandler(this.OnEnableSuperSearchButton_Click);
            // 
            // _reindexButton
            // 
            this._reindexButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this._reindexButton.AutoSize = true;
            this._reindexButton.Location = new System.Drawing.Point(267, 12);
            this._reindexButton.Name = "_reindexButton";
            this._reindexButton.Size = new System.Drawing.Size(75, 24);
            this._reindexButton.TabIndex = 1;
            this._reindexButton.Text = "Reindex";
            this._reindexButton.UseVisualStyleBackColor = true;
            this._reindexButton.Click += new System.EventHandler(this.OnReindexButtonClick);
            // 
            // _indexStatusLbl
            // 
            this._indexStatusLbl.AutoSize = true;
            this._indexStatusLbl.Location = new System.Drawing.Point(6, 18);
            this._indexStatusLbl.Name = "_indexStatusLbl";
            this._indexStatusLbl.Size = new System.Drawing.Size(67, 13);
            this._indexStatusLbl.TabIndex = 0;
            this._indexStatusLbl.Text = "Index status:";
            this._indexStatusLbl.Resize += new System.EventHandler(this.OnIndexStatusLblResize);
            // 
            // _IndexingStatus
            // 
            this._IndexingStatus.AutoSize = true;
            this._IndexingStatus.Location = new System.Drawing.Point(79, 18);
            this._IndexingStatus.Name = "_IndexingStatus";
            this._IndexingStatus.Size = new System.Drawing.Size(86, 13);
            this._IndexingStatus.TabIndex = 0;
            this._IndexingStatus.Text = "Collecting data...";
            // 
            // _disableStreamsFeatureCheckBox
            // 
            this._disableStreamsFeatureCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._disableStreamsFeatureCheckBox.AutoEllipsis = true;
            this._disableStreamsFeatureCheckBox.Location = new System.Drawing.Point(9, 19);
            this._disableStreamsFeatureCheckBox.Name = "_disableStreamsFeatureCheckBox";
            this._disableStreamsFeatureCheckBox.Size = new System.Drawing.Size(333, 17);
            this._disableStreamsFeatureCheckBox.TabIndex = 4;
            this._disableStreamsFeatureCheckBox.Text = "Disable streams";
            this._disableStreamsFeatureCheckBox.UseVisualStyleBackColor = true;
            // 
            // _disableAddinButton
            // 
            this._disableAddinButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this._disableAddinButton.AutoSize = true;
            this._disableAddinButton.Location = new System.Drawing.Point(203, 87);
            this._disableAddinButton.Name = "_disableAddinButton";
            this._disableAddinButton.Size = new System.Drawing.Size(139, 24);
            this._disableAddinButton.TabIndex = 7;
            this._disableAddinButton.Text = "Disable Minevio for Outlook";
            this._disableAddinButton.UseVisualStyleBackColor = true;
            this._disableAddinButton.Click += new System.EventHandler(this.OnDisableAddinButtonClick);
            // 
            // _generalGroupBox
            // 
            this._generalGroupBox.Controls.Add(this._minevioRibbonGroupPosEndcheckBox);
            this._generalGroupBox.Controls.Add(this._disableNotificationMailsBrowserCheckBox);
            this._generalGroupBox.Controls.Add(this._disableStreamsFeatureCheckBox);
            this._generalGroupBox.Controls.Add(this._disableAddinButton);
            this._generalGroupBox.Dock = System.Windows.Forms.DockStyle.Top;
            this._generalGroupBox.Location = new System.Drawing.Point(3, 74);
            this._generalGroupBox.Name = "_generalGroupBox";
            this._generalGroupBox.Size = new System.Drawing.Size(348, 117);
            this._generalGroupBox.TabIndex = 3;
            this._generalGroupBox.TabStop = false;
            this._generalGroupBox.Text = "General";
            // 
            // _minevioRibbonGroupPosEndcheckBox
            // 
            this._minevioRibbonGroupPosEndcheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._minevioRibbonGroupPosEndcheckBox.AutoEllipsis = true;
            this._minevioRibbonGroupPosEndcheckBox.Location = new System.Drawing.Point(9, 61);
            this._minevioRibbonGroupPosEndcheckBox.Name = "_minevioRibbonGroupPosEndcheckBox";
            this._minevioRibbonGroupPosEndcheckBox.Size = new System.Drawing.Size(333, 17);
            this._minevioRibbonGroupPosEndcheckBox.TabIndex = 6;
            this._minevioRibbonGroupPosEndcheckBox.Text = "Position Minevio ribbon group right most (requires restart)";
            this._minevioRibbonGroupPosEndcheckBox.UseVisualStyleBackColor = true;
            // 
            // _disableNotificationMailsBrowserCheckBox
            // 
            this._disableNotificationMailsBrowserCheckBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this._disableNotificationMailsBrowserCheckBox.AutoEllipsis = true;
            this._disableNotificationMailsBrowserCheckBox.Location = new System.Drawing.Point(9, 40);
            this._disableNotificationMailsBrowserCheckBox.Name = "_disableNotificationMailsBrowserCheckBox";
            this._disableNotificationMailsBrowserCheckBox.Size = new System.Drawing.Size(333, 17);
            this._disableNotificationMailsBrowserCheckBox.TabIndex = 5;
            this._disableNotificationMailsBrowserCheckBox.Text = "Disable notification emails preview";
            this._disableNotificationMailsBrowserCheckBox.UseVisualStyleBackColor = true;
            // 
            // OptionsGeneralControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this._generalGroupBox);
            this.Controls.Add(this._indexingGroup);
            this.Name = "OptionsGeneralControl";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Size = new System.Drawing.Size(354, 197);
            this._indexingGroup.ResumeLayout(false);
            this._indexingGroup.PerformLayout();
            this._generalGroupBox.ResumeLayout(false);
            this._generalGroupBox.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox _indexingGroup;
        private System.Windows.Forms.Button _reindexButton;
        private System.Windows.Forms.Label _IndexingStatus;
        private System.Windows.Forms.Button _disableAddinButton;
        private System.Windows.Forms.Label _indexStatusLbl;
        private System.Windows.Forms.Button _enableDisableSuperSearchButton;
        private System.Windows.Forms.GroupBox _generalGroupBox;
        private System.Windows.Forms.CheckBox _disableNotificationMailsBrowserCheckBox;
        private System.Windows.Forms.CheckBox _minevioRibbonGroupPosEndcheckBox;
        private System.Windows.Forms.CheckBox _disableOnlineExchangeIndexCheckBox;
        private System.Windows.Forms.CheckBox _disableStreamsFeatureCheckBox;

    }
}
