/*
 * Collects a task's text and a target project, optionally with an attached email, and either
 * creates the task on the server or, when CreateTask is false, just returns OK so the caller can
 * read TaskText and Project. NetworkProjectContainer supplies the network and project, and its
 * ProjectChanged event feeds them into the task text box and the Create button's enabled state.
 * Creation runs inside a cancelable wait form: the email is uploaded, then the task is created,
 * then a note links the file. Closing with unsent text asks for confirmation, and the host's
 * closing event goes through that same question once. OnLayout positions every control by hand,
 * and OnPaint frames the email row.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using CommonUI;
using CommonUI.LightUi;
using SolvaTra.Common;
using SolvaTra.Common.Context;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Common.Objects.Producteev;
using SolvaTra.Outlook.Common.Strings;
using EltaRel.Properties;
using SolvaTra.Providers.Producteev;
using EltaRel.Components.JView.JsonWrap;
using MessageBox = CommonUI.MessageBox;

namespace EltaRel.UI.Producteev
{
    [System.ComponentModel.DesignerCategory("")]
    internal sealed class CreateTaskForm : Form
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        
        /// <summary>
        /// Source of the selected network (provider) and project; its ProjectChanged event drives
        /// OnProjectChanged.
        /// </summary>
        private readonly NetworkProjectContainer _networkProjectContainer;
        
        private readonly CreateTaskTextBox _taskTextBox;
        
        private readonly LightImage _instructionsIcon;
        
        private readonly CheckBox _openCreatedTaskCheckBox;
        
        private readonly Button _closeButton;
        
        private readonly Button _createButton;
        
        /// <summary>
        /// Null when no email is attached, and then the three controls below stay null too, so
        /// every use of them is guarded by an _attachedEmail check.
        /// </summary>
        private readonly AttachedEmail _attachedEmail;
        private readonly LightLabel _convertLabel;
        private readonly LightLabel _subjectLabel;
        private readonly LightImage _emailImage;

        /// <summary>
        /// Holds the submitted text: it is written when Create is clicked with valid input or
        /// through the TaskText setter, not while the user types.
        /// </summary>
        private string _taskText;
        /// <summary>
        /// When false, clicking Create skips the server and only records the project and returns
        /// OK.
        /// </summary>
        private bool _createTask = true;
        /// <summary>
        /// Set when the closing question was already answered from the host closing event, so
        /// OnClosing does not ask a second time.
        /// </summary>
        private bool _closeConfirmed;

        public CreateTaskForm(AttachedEmail attachedEmail = null)
        {
            _attachedEmail = attachedEmail;

            DoubleBuffered = true;

            SuspendLayout();

            _networkProjectContainer = new NetworkProjectContainer(this);

            _taskTextBox = new CreateTaskTextBox(this, false);
            _taskTextBox.BackColor = Color.White;
            _taskTextBox.AcceptsReturn = false;
            _taskTextBox.AutoSize = false;
            _taskTextBox.Multiline = true;
            _taskTextBox.TextboxPadding = HiDpiUtils.ScaleValue(new Padding(1, 3, 2, 2));
            _taskTextBox.BorderColor = Color.DarkGray;

            // With an email, the task text starts as the email subject.
            if (_attachedEmail != null)
            {
                _taskTextBox.Text = _attachedEmail.Subject;

                _convertLabel = new LightLabel(this, OStrings.CreateTask_ConvertLabel, RenderUtils.Segoe8);
                _subjectLabel = new LightLabel(this, _attachedEmail.Subject, RenderUtils.Segoe8) { ShowTooltipOnTrimmedText = true };
                _emailImage = new LightImage(this, CachedResources.EmailIcon);
            }

            _instructionsIcon = new LightImage(this, CommonUI.GalleryImages.Common16Images.Question);
            _instructionsIcon.TooltipText = OStrings.O_Producteev_CreateTask_Form_InstructionsTooltip;

            _openCreatedTaskCheckBox = new CheckBox();
            _openCreatedTaskCheckBox.AutoSize = false;
            _openCreatedTaskCheckBox.AutoEllipsis = true;
            _openCreatedTaskCheckBox.Text = OStrings.O_Producteev_CreateTask_Form_OpenTaskInNewWindow;
            // The initial state comes from the cache and is written back only after a successful
            // create.
            _openCreatedTaskCheckBox.Checked = OutlookContext.Context.OutlookCache.OpenTaskInNewWindow;
            Controls.Add(_openCreatedTaskCheckBox);

            _closeButton = new Button();
            _closeButton.AutoSize = true;
            _closeButton.Text = SolvaTra.Common.Strings.GStrings.G_Close;
            _closeButton.Padding = new Padding(HiDpiUtils.ScaleValue(5), 0, HiDpiUtils.ScaleValue(5), 0);
            _closeButton.MinimumSize = HiDpiUtils.ScaleValue(new Size(75, 0));
            // Clicking Close sets DialogResult to Cancel, so OnClosing still asks about unsent
            // text.
            _closeButton.DialogResult = DialogResult.Cancel;
            Controls.Add(_closeButton);

            _createButton = new Button();
            _createButton.AutoSize = true;
            _createButton.Text = OStrings.O_Producteev_CreateTask_Form_CreateButton;
            _createButton.Padding = _closeButton.Padding;
            _createButton.MinimumSize = _closeButton.MinimumSize;
            Controls.Add(_createButton);

            StartPosition = FormStartPosition.CenterParent;
            Font = RenderUtils.Segoe8;
            Text = OStrings.O_Producteev_CreateTask_Form_Title;
            Icon = CachedResources.Icon_Producteev;
            MaximizeBox = false;
            Size = HiDpiUtils.ScaleValue(new Size(420, 240));
            MinimumSize = HiDpiUtils.ScaleValue(new Size(350, 220));

            // The text box, check box, Create and Close follow each other in tab order.
            _taskTextBox.TabIndex = 2;
            _openCreatedTaskCheckBox.TabIndex = 3;
            _createButton.TabIndex = 4;
            _closeButton.TabIndex = 5;

            ResumeLayout();
            PerformLayout();

            // Runs once before ProjectChanged is subscribed, so the text box gets the initial
            // provider and project and the button reflects any prefilled subject.
            OnProjectChanged();
            if (_taskTextBox.Project != null)
                _taskTextBox.Select();

            // Removed again in OnClosing once a close actually goes ahead.
            OutlookContext.Context.GetEventHolder<OutlookClosingEventArgs>().Event += OnOutlookClosingEvent;

            _networkProjectContainer.ProjectChanged += OnProjectChanged;
            _closeButton.Click += OnCloseButtonClick;
            _createButton.Click += OnCreateButtonClick;
            _taskTextBox.TextboxTextChanged += OnTaskTextboxTextChanged;
            FormClosing += OnClosing;

            // Escape is handled on each focusable control because each one receives its own key
            // events.
            _taskTextBox.TextboxKeyDown += OnTextboxKeyDown;
            _networkProjectContainer.NetworksComboBox.KeyDown += OnTextboxKeyDown;
            _networkProjectContainer.ProjectTextBox.TextboxKeyDown += OnTextboxKeyDown;
            _closeButton.KeyDown += OnTextboxKeyDown;
            _createButton.KeyDown += OnTextboxKeyDown;
        }

        public string AcceptButtonText
        {
            get
            {
                return _createButton.Text;
            }
            set
            {
                _createButton.Text = value;
            }
        }

        /// <summary>
        /// Hiding the check box when no task is created, because there is then no new task to open.
        /// </summary>
        public bool CreateTask
        {
            get
            {
                return _createTask;
            }
            set
            {
                if (_createTask != value)
                {
                    _createTask = value;
                    _openCreatedTaskCheckBox.Visible = _createTask;
                }
            }
        }

        public ProducteevProject Project
        {
            get { return _networkProjectContainer.Project; }
        }

        /// <summary>
        /// The setter also fills the text box, which raises TextboxTextChanged and updates the
        /// Create button.
        /// </summary>
        public string TaskText
        {
            get { return _taskText; }
            set
            {
                _taskText = value;
                _taskTextBox.Text = value;
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Moves the caret to the end of a prefilled subject.
            if (_taskTextBox.Text.Length > 0)
                _taskTextBox.SelectionStart = _taskTextBox.Text.Length;
        }

        /// <summary>
        /// Lays out from the edges inward: buttons at bottom right, Create 11 left of Close, the
        /// check box filling the space left of Create, the help icon just above Close, and the text
        /// box stretching from below the network/project row down to 7 above the icon. For example,
        /// with a 23-high Close button and a 17-high check box, the check box top is Close.Top + 3.
        /// </summary>
        protected override void OnLayout(LayoutEventArgs args)
        {
            int clientWidth = ClientRectangle.Width - HiDpiUtils.ScaleValue(6);

            _networkProjectContainer.Top = HiDpiUtils.ScaleValue(6);
            _networkProjectContainer.Left = HiDpiUtils.ScaleValue(5);
            _networkProjectContainer.Width = clientWidth - _networkProjectContainer.Left;

            _closeButton.Top = ClientRectangle.Height - _closeButton.Height - HiDpiUtils.ScaleValue(7);
            _closeButton.Left = ClientRectangle.Width - HiDpiUtils.ScaleValue(6) - _closeButton.Width;

            _createButton.Top = _closeButton.Top;
            _createButton.Left = _closeButton.Left - _createButton.PreferredSize.Width - HiDpiUtils.ScaleValue(11);

            _openCreatedTaskCheckBox.Top = _closeButton.Top + (_closeButton.Height - _openCreatedTaskCheckBox.Height) / 2;
            _openCreatedTaskCheckBox.Left = _networkProjectContainer.Left;
            _openCreatedTaskCheckBox.Width = _createButton.Left - _networkProjectContainer.Left - HiDpiUtils.ScaleValue(5);

            _instructionsIcon.Top = _closeButton.Top - HiDpiUtils.ScaleValue(7) - _instructionsIcon.Height;
            _instructionsIcon.Left = clientWidth - _instructionsIcon.Width;

            _taskTextBox.Top = _networkProjectContainer.Bottom + HiDpiUtils.ScaleValue(8);
            _taskTextBox.Left = _networkProjectContainer.Left;
            _taskTextBox.Width = clientWidth - _taskTextBox.Left;
            _taskTextBox.Height = _instructionsIcon.Top - _taskTextBox.Top - HiDpiUtils.ScaleValue(7);

            if (_attachedEmail != null)
            {
                // Height of the strip between the text box and the buttons; the email row is
                // centered in it. For example, a 30 strip and a 13-high label give label top =
                // text box bottom + 8.
                int center = _closeButton.Top - _taskTextBox.Bottom;
                _convertLabel.Top = _taskTextBox.Bottom + (center - _convertLabel.Height) / 2;
                _convertLabel.Left = _networkProjectContainer.Left;

                _emailImage.Top = _taskTextBox.Bottom + (center - _emailImage.Height) / 2;
                _emailImage.Left = _convertLabel.Right + HiDpiUtils.ScaleValue(6);

                _subjectLabel.Top = _taskTextBox.Bottom + (center - _subjectLabel.Height) / 2;
                _subjectLabel.Left = _emailImage.Right + HiDpiUtils.ScaleValue(3);
                // Stops the subject just before the help icon; trimmed subjects show a tooltip.
                _subjectLabel.MaxWidth = _instructionsIcon.Left - _subjectLabel.Left - HiDpiUtils.ScaleValue(5);
                _subjectLabel.PerformLayout();
            }

            base.OnLayout(args);

            // Forces a repaint so OnPaint draws the email frame at the new positions.
            Invalidate();
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (_attachedEmail != null)
            {
                // The frame starts 6 left of the image and 4 above the higher of image and label.
                // Its right edge lands 3 past the label's maximum right edge, since label left is
                // image right + 3.
                Point location = new Point(_emailImage.Left - HiDpiUtils.ScaleValue(6), Math.Min(_emailImage.Top, _subjectLabel.Top) - HiDpiUtils.ScaleValue(4));
                Size size = new Size(_subjectLabel.MaxWidth + _emailImage.Right - location.X + HiDpiUtils.ScaleValue(3),
                                                            Math.Max(_subjectLabel.Height, _emailImage.Height) + HiDpiUtils.ScaleValue(3)*2);
                var rectangle = new Rectangle(location, size);

                e.Graphics.FillRectangle(Brushes.White, rectangle);
                e.Graphics.DrawRectangle(Pens.DarkGray, rectangle);
            }
            
            base.OnPaint(e);
        }

        private void OnOutlookClosingEvent(object sender, OutlookClosingEventArgs e)
        {
            // An earlier cancel from another handler is passed through without asking.
            e.Cancel = CheckClosing(e.Cancel);
            if (!e.Cancel)
            {
                // Marking the close as confirmed means OnClosing skips the question, since the user
                // already answered it above.
                _closeConfirmed = true;
                // Close raises FormClosing; OnClosing then skips the question because
                // _closeConfirmed is set.
                DialogResult = DialogResult.Cancel;
                Close();
            }
        }

        private void OnTextboxKeyDown(object sender, KeyEventArgs e)
        {
            Keys keys = e.KeyData;
            // Ignores keys already handled and any Ctrl or Alt combination. Shift is not excluded,
            // and masking with KeyCode drops it, so Shift+Escape also closes.
            if (e.Handled || (keys & (Keys.Control | Keys.Alt)) != 0)
            {
                return;
            }

            Keys keyCode = keys & Keys.KeyCode;
            if (keyCode == Keys.Escape)
            {
                // Escape closes as Cancel, so OnClosing may still ask about unsent text.
                DialogResult = DialogResult.Cancel;
                Close();
            }
        }

        private void OnClosing(object sender, FormClosingEventArgs e)
        {
            // An OK result, after a successful create or in non-create mode, closes without
            // asking.
            if (DialogResult != DialogResult.OK && !_closeConfirmed)
            {
                e.Cancel = CheckClosing(e.Cancel);
            }

            if (!e.Cancel)
            {
                // Unsubscribes only when the close goes ahead; a canceled close keeps the form
                // listening.
                OutlookContext.Context.GetEventHolder<OutlookClosingEventArgs>().Event -= OnOutlookClosingEvent;
            }
        }

        private void OnCloseButtonClick(object sender, EventArgs e)
        {
            Close();
        }

        private void OnTaskTextboxTextChanged(object sender, EventArgs e)
        {
            EnableDisableCreateButton();
        }

        private void OnCreateButtonClick(object sender, EventArgs e)
        {
            string task = _taskTextBox.Text;
            if (string.IsNullOrEmpty(task))
            {
                MessageBox.ShowErrorOk(OStrings.O_Producteev_CreateTask_Form_Error_EmptyTask);
                return;
            }

            if (_networkProjectContainer.Project == null)
            {
                MessageBox.ShowErrorOk(OStrings.O_Producteev_CreateTask_Form_Error_MissingProject);
                return;
            }

            ProducteevProvider provider = _networkProjectContainer.Network;
            ProducteevProject project = _networkProjectContainer.Project;

            // Stored before branching so the caller can read TaskText after an OK result in either
            // mode.
            _taskText = task;
            if (CreateTask)
            {
                Create(provider, project, task);
            }
            else
            {
                // Non-create mode remembers the project as last used and hands text and project
                // back to the caller through OK.
                OutlookContext.Context.OutlookCache.SetNetworkLastUsedProject(project, true);
                DialogResult = DialogResult.OK;
                Close();
            }
        }

        private void OnProjectChanged()
        {
            _taskTextBox.Provider = _networkProjectContainer.Network;
            _taskTextBox.Project = _networkProjectContainer.Project;
            EnableDisableCreateButton();
        }

        private void EnableDisableCreateButton()
        {
            // Enabled only with a network, a project and text that is not just whitespace.
            _createButton.Enabled = _networkProjectContainer.Network != null
                && _networkProjectContainer.Project != null
                && !_taskTextBox.Text.Trim().IsNullOrEmpty();
        }

        private bool CheckClosing(bool cancel)
        {
            // Asks only if the close is not already canceled and the text has non-whitespace
            // content. Answer 0 (Cancel) keeps the form open; any other result lets the close
            // proceed.
            if (!cancel && !_taskTextBox.Text.Trim().IsNullOrEmpty())
            {
                BringToFront();
                var result = MessageBox.ShowQuestion(OStrings.O_Producteev_CreateTask_Form_Question_BeforeClose,
                    new Dictionary<int, string>
                    {
                        {1, SolvaTra.Common.Strings.GStrings.G_Close},
                        {0, SolvaTra.Common.Strings.GStrings.G_Cancel}
                    });
                if (result == 0)
                {
                    cancel = true;
                }
            }

            return cancel;
        }

        private void Create(ProducteevProvider provider, ProducteevProject project, string task)
        {
            JsonObject json = null;
            // One handle is shared by the wait form and every service call; it carries
            // cancellation and splits progress 70% upload, 20% task, 10% note.
            OperationHandle operationHandle = new OperationHandle();
            // The returned exception is null on success; json is filled inside the lambda and read
            // afterwards.
            Exception error = WaitFormHandler.RunWithCancelableWaitForm(OStrings.O_Producteev_CreateTask_Form_Wait_Label, () =>
            {
                if (_attachedEmail != null)
                {
                    JsonObject fileJson;
                    using (operationHandle.StartProgressSubRange(0.7))
                    {
                        // Uploading first gives the file id that the note needs, and the note also
                        // needs the created task's id.
                        fileJson = provider.FileService.UploadFileSync(_attachedEmail.MsgFileName, operationHandle);
                    }

                    using (operationHandle.StartProgressSubRange(0.2))
                    {
                        json = provider.TaskService.CreateTaskSync(project.Id, task, operationHandle);
                    }

                    using (operationHandle.StartProgressSubRange(0.1))
                    {
                        AddNoteWithAttachmentSync(fileJson, json, provider, operationHandle);
                    }
                }
                else
                {
                    json = provider.TaskService.CreateTaskSync(project.Id, task, operationHandle);
                }
            }, operationHandle);

            // Cancellation is checked before errors, so a canceled run leaves the form open
            // without an error message.
            if (operationHandle.IsCanceled)
            {
                _log.Info("User canceled task create.", error);
                return;
            }

            if (error == null)
            {
                _log.Info("Post status update finished successfully.");
                DialogResult = DialogResult.OK;
                // The check box state and last-used project are saved only after a successful
                // create.
                OutlookContext.Context.OutlookCache.OpenTaskInNewWindow = _openCreatedTaskCheckBox.Checked;
                OutlookContext.Context.OutlookCache.SetNetworkLastUsedProject(project, true);
                // Closes with OK, so no question is asked, then raises the preview event with the
                // provider id and the created task's JSON if the box is checked.
                Close();

                if (_openCreatedTaskCheckBox.Checked)
                {
                    SolvaTraContext.Context.Invoke(this, new OpenProducteevTaskPreviewEventArgs(provider.ProviderId, json));
                }
            }
            else
            {
                _log.Error(@"Error creating new task.", error);
                // On failure the form stays open with its text, so the user can retry.
                MessageBox.ShowErrorOk(OStrings.O_Producteev_CreateTask_Form_Error_Server, error.Message);
            }
        }

        /// <summary>
        /// Adds a note to the new task, titled with the email subject and attaching the uploaded
        /// file by the id read from fileJson["file"]. It does nothing without an email or an upload
        /// result.
        /// </summary>
        private void AddNoteWithAttachmentSync(JsonObject fileJson, JsonObject json, ProducteevProvider currentProvider, OperationHandle operationHandle)
        {
            if (_attachedEmail != null && fileJson != null)
            {
                ProducteevJViewJson taskJson = new ProducteevJViewJson(json);
                currentProvider.NoteService.CreateNoteSync(taskJson.TaskId, _attachedEmail.Subject, new [] { fileJson["file"].GetString("id") }, operationHandle);
            }
        }
    }
}
