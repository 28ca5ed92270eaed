/*
 * A light-UI panel holding a text box for typing a new task title and, beneath it, a link label
 * naming the project the task will be created in. Focusing the text box binds the handler's
 * provider and picks a project: the filter object if it is a project, otherwise the cached
 * last-used project, otherwise the first project returned by an asynchronous fetch. Clicking the
 * label opens a projects popup to change that choice. Enter creates the task through the handler
 * and keeps the panel disabled until the callback, and Tab hands focus to the tasks list. Clear
 * resets provider and project so that the next focus repeats the selection.
 */
namespace EltaRel.UI.Producteev.View
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Reflection;
    using CommonUI;
    using CommonUI.LightUi;
    using SolvaTra.Common.Interfaces;
    using SolvaTra.Common.Logging;
    using SolvaTra.Common.Utilities;
    using SolvaTra.Common.Objects.Producteev;
    using SolvaTra.Providers.Producteev;
    using SolvaTra.Outlook.Common;
    using SolvaTra.Outlook.Common.Strings;
    using EltaRel.Components.Producteev;

    internal sealed class ProducteevViewCreateTaskPanel : LightContainer
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ProducteevViewControl _producteevViewControl;
        private readonly ProducteevViewHandler _handler;

        private CreateTaskTextBox _createTaskTextBox;
        private LightLabelLinkLabel _createTaskInLabel;

        /// <summary>
        /// Handle of the pending first-project fetch; the label click cancels it so that a late
        /// result cannot overwrite a project the user picked.
        /// </summary>
        private IOperationHandle _loadProjectHandle;

        public ProducteevViewCreateTaskPanel(ProducteevViewControl producteevViewControl, ProducteevViewHandler handler) : base(true, true)
        {
            ArgChecker.AssertArgNotNull(producteevViewControl, "_producteevViewControl");
            ArgChecker.AssertArgNotNull(handler, "_handler");

            _producteevViewControl = producteevViewControl;
            _handler = handler;

            _createTaskTextBox = new CreateTaskTextBox(true);
            _createTaskTextBox.AcceptsReturn = false;
            _createTaskTextBox.InfoText = OStrings.O_ProducteevView_TypeCreateTask;
            _createTaskTextBox.TextboxKeyDown += OnTextboxKeyDown;
            _createTaskTextBox.TextboxGotFocus += OnTextboxGotFocus;
            _createTaskTextBox.BorderColor = RenderUtils.BorderColor;
            _createTaskTextBox.BackColor = Color.White;
            this.AddChildControl(_createTaskTextBox);

            _createTaskInLabel = new LightLabelLinkLabel(RenderUtils.Segoe8, RenderUtils.LightBlackColor, RenderUtils.Segoe8, RenderUtils.LightBlueColor);
            _createTaskInLabel.HoverFont = RenderUtils.Segoe8Underline;
            // Stays hidden until OnTextboxGotFocus decides whether the user may need to choose a
            // project.
            _createTaskInLabel.Visible = false;
            _createTaskInLabel.Click += OnCreateTaskInLabelClick;
            this.AddChildControl(_createTaskInLabel);
        }

        /// <summary>
        /// Forwards the state to the text box, so disabling the panel while a task is being created
        /// also blocks typing.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return base.Enabled;
            }
            set
            {
                base.Enabled = value;
                _createTaskTextBox.Enabled = value;
            }
        }

        public bool Focused
        {
            get
            {
                return _createTaskTextBox.Focused;
            }
        }

        public string Text
        {
            get
            {
                return _createTaskTextBox.Text;
            }
            set
            {
                _createTaskTextBox.Text = value;
            }
        }

        public bool Focus()
        {
            return _createTaskTextBox.Focus();
        }

        public void Clear(bool clearText)
        {
            _createTaskInLabel.Visible = false;
            // A null Provider is the marker OnTextboxGotFocus checks, so resetting it makes the
            // next focus redo the whole project selection.
            _createTaskTextBox.Provider = null;
            _createTaskTextBox.Project = null;
            if (clearText)
            {
                _createTaskTextBox.Text = String.Empty;
            }

            // Enter and leaving this logic is managed via the textbox gotfocus event as well
            if (_createTaskTextBox.Focused)
            {
                OnTextboxGotFocus(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Opens the projects popup below the clicked label and, on a non-null selection, makes
        /// that project the target for new tasks.
        /// </summary>
        private void OnCreateTaskInLabelClick(LightLabelLinkLabel label, int index, LightMouseEventArgs e)
        {
            if (_loadProjectHandle != null)
            {
                _loadProjectHandle.Cancel();
            }

            _log.Debug("Show producteev create task projects popup...");
            Control parentControl = this.GetParentControl();
            ProducteevAutoCompletePopup projectsPopup = new ProducteevAutoCompletePopup(parentControl.Handle, _handler.Provider, ProducteevSearchType.Projects, true);
            // The popup's right edge sits 26 scaled pixels right of the click, but it never starts
            // left of the label; e.g. a click at 200 with a 300-wide popup gives 200-300+26=-74,
            // clamped to a LeftDeep of 10, so the triangle is at min(190, 274)=190, under the
            // click.
            int popupX = Math.Max(label.LeftDeep, e.Location.X - projectsPopup.Width + HiDpiUtils.ScaleValue(26));
            projectsPopup.TrianglePosition = Math.Min(e.Location.X - popupX, projectsPopup.Width - HiDpiUtils.ScaleValue(26));
            projectsPopup.ItemsSelected += (ProducteevObjectBase project) =>
            {
                if (project != null)
                {
                    _createTaskTextBox.Project = (ProducteevProject)project;
                    _createTaskInLabel.SetText(OStrings.O_ProducteevView_CreateTaskIn, project.Name);
                    // The label text changed, so its width and the panel layout have to be
                    // recomputed.
                    this.InvalidateLayout(true, false);
                    _createTaskTextBox.Focus();
                }
            };
            projectsPopup.ShowPopup(parentControl, popupX, label.BottomDeep);
        }

        /// <summary>
        /// Does work only while Provider is null, i.e. on the first focus after construction or
        /// after Clear; later focus events leave the chosen project alone.
        /// </summary>
        private void OnTextboxGotFocus(object sender, EventArgs e)
        {
            if (_createTaskTextBox.Provider == null)
            {
                _createTaskTextBox.Provider = _handler.Provider;
                _createTaskTextBox.Project = null;

                // When the view is filtered to one project, tasks go there and no label is
                // offered.
                if (_handler.FilterObject != null && _handler.FilterObject.IsProject)
                {
                    _createTaskInLabel.Visible = false;
                    _createTaskTextBox.Project = (ProducteevProject)_handler.FilterObject;
                }
                else
                {
                    _createTaskInLabel.Visible = true;
                    ProducteevProject project = OutlookContext.Context.OutlookCache.GetNetworkLastUsedProject(_handler.Provider.ProviderId, true);
                    if (project != null)
                    {
                        _createTaskTextBox.Project = project;
                        _createTaskInLabel.SetText(OStrings.O_ProducteevView_CreateTaskIn, project.Name);
                    }
                    else
                    {
                        // No cached project: the label asks the user to select one while the task
                        // service is queried, and the first project returned becomes the default.
                        _createTaskInLabel.SetText(OStrings.O_ProducteevView_CreateTaskIn, OStrings.O_ProducteevView_CreateTaskInSelect);

                        _loadProjectHandle = new OperationHandle();
                        _handler.Provider.TaskService.GetProjects(1, 1, _loadProjectHandle, (ProducteevProject[] projects, Exception exception) =>
                        {
                            // A canceled fetch means the user already opened the popup, so its
                            // result is dropped.
                            if (!_loadProjectHandle.IsCanceled && projects.Length > 0)
                            {
                                _createTaskTextBox.Project = projects[0];
                                _createTaskInLabel.SetText(OStrings.O_ProducteevView_CreateTaskIn, projects[0].Name);
                                this.InvalidateLayout(true, false);
                            }
                        });
                    }
                }

                // The label may have been shown or hidden, which changes the panel height.
                this.InvalidateLayout(true, true);
            }
        }

        private void OnTextboxKeyDown(object sender, KeyEventArgs e)
        {
            if (!e.Handled)
            {
                if (e.KeyCode == Keys.Tab)
                {
                    _producteevViewControl.SetFocusOnTasksList();
                    e.Handled = true;
                }
                else if (e.KeyCode == Keys.Enter && !Text.IsNullOrEmpty())
                {
                    // Enter with text but no project shows a message instead of creating a task.
                    if (_createTaskTextBox.Project != null)
                    {
                        // The panel stays disabled until the handler's callback, which blocks a
                        // second submit of the same text; the project is saved as last used before
                        // the request is sent.
                        Enabled = false;
                        OutlookContext.Context.OutlookCache.SetNetworkLastUsedProject(_createTaskTextBox.Project, false);
                        _handler.CreateTask(Text, _createTaskTextBox.Project, delegate(Boolean successful)
                        {
                            Enabled = true;
                            if (successful)
                            {
                                // On failure the text is kept, so the user can press Enter again.
                                Text = String.Empty;
                            }
                            Focus();
                        });
                    }
                    else
                    {
                        _producteevViewControl.ShowMessagePopup(OStrings.O_ProducteevView_CreateTaskNoProject, 15000, 1);
                    }
                }
            }
        }

        /// <summary>
        /// The text box is 3 scaled pixels narrower than the panel; the height ends at the label
        /// when it is visible, otherwise at the text box plus 2 scaled pixels.
        /// </summary>
        protected override void Layout()
        {
            _createTaskTextBox.Width = this.Width - HiDpiUtils.ScaleValue(3);
            _createTaskTextBox.PerformLayout();
            if (_createTaskInLabel.Visible)
            {
                _createTaskInLabel.Location = new Point(_createTaskTextBox.Left, _createTaskTextBox.Bottom + HiDpiUtils.ScaleValue(4));
                _createTaskInLabel.MaxWidth = this.Width;
                _createTaskInLabel.PerformLayout();
                this.Height = _createTaskInLabel.Bottom;
            }
            else
            {
                this.Height = _createTaskTextBox.Height + HiDpiUtils.ScaleValue(2);
            }
        }
    }
}
