/*
 * Shows and edits the Producteev-specific fields of one task in the task JView: assignees, due
 * date, repeat, labels, followers and subtasks, each laid out as a row of icon, caption, value
 * control and loading spinner. SetJViewItem fills the rows from a ProducteevJViewJson, and Layout
 * stacks them vertically, letting a wrapped panel push the next row down. Clicks open at most one
 * popup at a time, held in _popup. Each edit is applied to the UI at once, sent through the
 * IProducteevInlineActions handler, and undone in the handler's callback if it reports failure;
 * the handler's busy flags drive the spinners and disabled links on the next layout pass.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using CommonUI;
using CommonUI.LightUi;
using CommonUI.Misc;
using CommonUI.Properties;
using SolvaTra.Common;
using SolvaTra.Common.Objects.Producteev;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;
using SolvaTra.Providers.Producteev;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Strings;
using EltaRel.Components.JView.JsonWrap;
using EltaRel.UI.Producteev;
using Control = System.Windows.Forms.Control;

namespace EltaRel.UI.JView.Producteev
{
    /// <summary>
    /// Contains the unique information of a Producteev task within the task JView.
    /// </summary>
    public sealed class ProducteevBody : LightContainer
    {
        /// <summary>
        /// Widest caption width, cached by the first Layout call; -1 means not measured yet, and
        /// LeftPanelWidth reports -1 until then.
        /// </summary>
        private int _maxLblWidth = -1;

        // Assignees
        private readonly LightLabel _assigneesIcon;
        /// <summary>
        /// Each row below has the same four parts: a glyph icon from the Producteev font, a caption
        /// label, a value control, and an animated loading circle that starts hidden and is shown
        /// by Layout while the matching handler request runs.
        /// </summary>
        private readonly LightLabel _assigneesLabel;
        /// <summary>
        /// Holds one ProducteevContactControl per assignee, plus the clickable "add assignee" link
        /// that raises LabelClick.
        /// </summary>
        private readonly LightLayoutPanel _assigneesPanel;
        private readonly LightImageAnimated _assigneesLoadingCircleImage;

        // Due Date
        private readonly LightLabel _dueDateIcon;
        private readonly LightLabel _dueDateLabel;
        /// <summary>
        /// Clickable link showing the formatted due date or the "no due date" text; clicking it
        /// opens the schedule popup.
        /// </summary>
        private readonly LightLabel _dueDateDateLabel;
        private readonly LightImageAnimated _dueDateLoadingCircleImage;

        // Repeat
        private readonly LightLabel _repeatIcon;
        private readonly LightLabel _repeatLabel;
        /// <summary>
        /// Link label whose text is built from a format and argument list in UpdateRepeatUi; its
        /// Click passes the argument index, so the type part and the value part of the text open
        /// different editors.
        /// </summary>
        private readonly LightLabelLinkLabel _repeatValueLabel;
        private readonly LightImageAnimated _repeatLoadingCircleImage;

        // Labels
        private readonly LightLabel _labelsIcon;
        private readonly LightLabel _labelsLabel;
        private readonly LightLayoutPanel _labelsPanel;
        private readonly LightImageAnimated _labelsLoadingCircleImage;

        // Followers
        private readonly LightLabel _followersIcon;
        private readonly LightLabel _followersLabel;
        private readonly LightLayoutPanel _followersPanel;
        private readonly LightImageAnimated _followersLoadingCircleImage;

        // Subtasks
        private readonly LightLabel _subtasksIcon;
        private readonly LightLabel _subtasksLabel;
        private readonly LightLayoutPanel _subtasksPanel;
        private readonly LightImageAnimated _subtasksLoadingCircleImage;

        /// <summary>
        /// Performs every server-side change and reports permissions, pause state and which
        /// requests are still running; this control never calls the provider for updates directly.
        /// </summary>
        private readonly IProducteevInlineActions _producteevHandler;

        /// <summary>
        /// The task currently shown; null after ClearJViewItem. Event handlers read the project
        /// JSON, schedule and repeat settings from it, so they expect an item to be set.
        /// </summary>
        private ProducteevJViewJson _jsonObj;
        /// <summary>
        /// The single open popup of any kind. Opening a new one disposes the previous one first,
        /// and clearing the item or scrolling the parent disposes it.
        /// </summary>
        private PopupForm _popup;

        /// <summary>
        /// Initializes a new instance of the <see cref="ProducteevBody"/> class with the informed Producteev handler.
        /// </summary>
        /// <param name="producteevHandler">The Producteev handler.</param>
        public ProducteevBody(IProducteevInlineActions producteevHandler) : base(false, false)
        {
            // Stored before any control is built because Layout and every event handler query it.
            _producteevHandler = producteevHandler;

            // Assignees

            char producteevChar = ProducteevFontCharacters.Contact;
            _assigneesIcon = new LightLabel(producteevChar.ToString(CultureInfo.InvariantCulture), RenderUtils.ProducteevFont11, ProducteevUiUtils.ForeColor)
            {
                AntiAliasing = true
            };
            // Every child is registered through AddChildControl so the container owns, paints and
            // disposes it; Layout only positions the controls created here.
            AddChildControl(_assigneesIcon);

            _assigneesLabel = new LightLabel(OStrings.O_JView_Producteev_Assignees_Label, RenderUtils.Segoe8, ProducteevUiUtils.ForeColor);
            AddChildControl(_assigneesLabel);

            // The assignees panel gets no empty-items text, unlike the labels, followers and
            // subtasks panels, so with no assignees it shows only the add link.
            _assigneesPanel = new LightLayoutPanel(linkColor: RenderUtils.LinkBlueColor, clickable: true, addItemText: OStrings.O_JView_Producteev_AddAssignee_Label)
            {
                ItemMaxWidth = HiDpiUtils.ScaleValue(200)
            };
            // Contact and label items are capped at 200 scaled pixels wide so one long name cannot
            // stretch a whole row.
            AddChildControl(_assigneesPanel);

            _assigneesLoadingCircleImage = new LightImageAnimated(CachedResources.LoadingCircle) {Visible = false};
            AddChildControl(_assigneesLoadingCircleImage);

            // Due Date

            producteevChar = ProducteevFontCharacters.Deadline;
            _dueDateIcon = new LightLabel(producteevChar.ToString(CultureInfo.InvariantCulture), RenderUtils.ProducteevFont11, ProducteevUiUtils.ForeColor)
            {
                AntiAliasing = true
            };
            AddChildControl(_dueDateIcon);

            _dueDateLabel = new LightLabel(OStrings.O_JView_Producteev_DueDate_Label, RenderUtils.Segoe8, ProducteevUiUtils.ForeColor);
            AddChildControl(_dueDateLabel);

            // Null text at construction; UpdateScheduleUi sets the real text when an item is
            // assigned.
            _dueDateDateLabel = new LightLabel(null, RenderUtils.Segoe8, RenderUtils.LinkBlueColor, true)
            {
                HoverFont = RenderUtils.Segoe8Underline
            };
            AddChildControl(_dueDateDateLabel);

            _dueDateLoadingCircleImage = new LightImageAnimated(CachedResources.LoadingCircle) {Visible = false};
            AddChildControl(_dueDateLoadingCircleImage);

            // Repeat

            producteevChar = ProducteevFontCharacters.Repeat;
            _repeatIcon = new LightLabel(producteevChar.ToString(CultureInfo.InvariantCulture), RenderUtils.ProducteevFont11, ProducteevUiUtils.ForeColor)
            {
                AntiAliasing = true
            };
            AddChildControl(_repeatIcon);

            _repeatLabel = new LightLabel(OStrings.O_JView_Producteev_Repeat_Label, RenderUtils.Segoe8, ProducteevUiUtils.ForeColor);
            AddChildControl(_repeatLabel);

            // The two fonts and colors appear to be for plain text and for the link parts
            // respectively; the hover font underlines a link on mouse-over.
            _repeatValueLabel = new LightLabelLinkLabel(RenderUtils.Segoe8, ProducteevUiUtils.ForeColor, RenderUtils.Segoe8, RenderUtils.LinkBlueColor)
            {
                HoverFont = RenderUtils.Segoe8Underline
            };
            AddChildControl(_repeatValueLabel);

            _repeatLoadingCircleImage = new LightImageAnimated(CachedResources.LoadingCircle) {Visible = false};
            AddChildControl(_repeatLoadingCircleImage);

            // Labels

            producteevChar = ProducteevFontCharacters.Labels;
            _labelsIcon = new LightLabel(producteevChar.ToString(CultureInfo.InvariantCulture), RenderUtils.ProducteevFont11, ProducteevUiUtils.ForeColor, false);
            AddChildControl(_labelsIcon);

            _labelsLabel = new LightLabel(OStrings.O_JView_Producteev_Labels_Label, RenderUtils.Segoe8, ProducteevUiUtils.ForeColor);
            AddChildControl(_labelsLabel);

            // The labels panel shows a "no labels" text when empty, while the followers and
            // subtasks panels below reuse their add text for the empty state.
            _labelsPanel = new LightLayoutPanel(emptyItemsText: OStrings.O_JView_Producteev_NoLabels_Label, linkColor: RenderUtils.LinkBlueColor, clickable: true, addItemText: OStrings.O_JView_Producteev_AddLabel_Label)
            {
                ItemMaxWidth = HiDpiUtils.ScaleValue(200)
            };
            AddChildControl(_labelsPanel);

            _labelsLoadingCircleImage = new LightImageAnimated(CachedResources.LoadingCircle) {Visible = false};
            AddChildControl(_labelsLoadingCircleImage);

            // Followers

            producteevChar = ProducteevFontCharacters.Eye;
            _followersIcon = new LightLabel(producteevChar.ToString(CultureInfo.InvariantCulture), RenderUtils.ProducteevFont11, ProducteevUiUtils.ForeColor)
            {
                AntiAliasing = true
            };
            AddChildControl(_followersIcon);

            _followersLabel = new LightLabel(OStrings.O_JView_Producteev_Followers_Label, RenderUtils.Segoe8, ProducteevUiUtils.ForeColor);
            AddChildControl(_followersLabel);

            _followersPanel = new LightLayoutPanel(emptyItemsText: OStrings.O_JView_Producteev_AddFollower_Label, linkColor: RenderUtils.LinkBlueColor, clickable: true, addItemText: OStrings.O_JView_Producteev_AddFollower_Label)
            {
                ItemMaxWidth = HiDpiUtils.ScaleValue(200)
            };
            AddChildControl(_followersPanel);

            _followersLoadingCircleImage = new LightImageAnimated(CachedResources.LoadingCircle) {Visible = false};
            AddChildControl(_followersLoadingCircleImage);

            // Subtasks

            producteevChar = ProducteevFontCharacters.Subtasks;
            _subtasksIcon = new LightLabel(producteevChar.ToString(CultureInfo.InvariantCulture), RenderUtils.ProducteevFont11, ProducteevUiUtils.ForeColor)
            {
                AntiAliasing = true
            };
            AddChildControl(_subtasksIcon);

            _subtasksLabel = new LightLabel(OStrings.O_JView_Producteev_Subtasks_Label, RenderUtils.Segoe8, ProducteevUiUtils.ForeColor);
            AddChildControl(_subtasksLabel);

            // Subtasks get one full-width row each (SingleItemInRow) with no item width cap, so
            // long titles use the whole panel width.
            _subtasksPanel = new LightLayoutPanel(emptyItemsText: OStrings.O_JView_Producteev_AddSubtask_Label, linkColor: RenderUtils.LinkBlueColor, clickable: true, addItemText: OStrings.O_JView_Producteev_AddSubtask_Label)
            {
                SingleItemInRow = true,
                HasItemsLabelFirst = true
            };
            AddChildControl(_subtasksPanel);

            _subtasksLoadingCircleImage = new LightImageAnimated(CachedResources.LoadingCircle) {Visible = false};
            AddChildControl(_subtasksLoadingCircleImage);

            // Events

            _assigneesPanel.LabelClick += OnAddAssigneeClick;
            // The panels' LabelClick is the add-item link; each handler checks permissions and
            // then opens a picker or text popup.
            _labelsPanel.LabelClick += OnAddLabelClick;
            _followersPanel.LabelClick += OnAddFollowerClick;
            _subtasksPanel.LabelClick += OnAddSubtaskClick;

            // The due date label and the repeat label open the schedule popup and the repeat
            // editors respectively.
            _dueDateDateLabel.Click += OnDueDateClick;
            _repeatValueLabel.Click += OnRepeatClick;
        }

        /// <summary>
        /// Undoes the MouseWheel subscription made in ParentControlSet so the parent control does
        /// not keep this body alive after disposal.
        /// </summary>
        protected override void Disposed()
        {
            base.Disposed();
            // Assumes a parent was set; the subscription only exists once ParentControlSet has
            // run.
            GetParentControl().MouseWheel -= OnParentMouseWheel;
        }

        /// <summary>
        /// Sets the JView item.
        /// </summary>
        /// <param name="jViewItem">The JView item.</param>
        public void SetJViewItem(ProducteevJViewJson jViewItem)
        {
            // Clears first so the panels do not accumulate items from the previous task and any
            // open popup is closed.
            ClearJViewItem();
            // Assigned before the UI updates because UpdateRepeatUi reads _jsonObj.Schedule for
            // yearly repeats.
            _jsonObj = jViewItem;

            // Restore fields to their initial state.
            UpdateScheduleUi(jViewItem.Schedule);
            UpdateRepeatUi(jViewItem.RepeatType, jViewItem.RepeatValue);

            // Assignee and follower controls come from the same contact overload; the bool picks
            // which remove handler gets wired.
            _assigneesPanel.AddRange(jViewItem.Assignees.Select(item => CreateControl(item, true)));
            _labelsPanel.AddRange(jViewItem.Labels.Select(CreateControl));
            _followersPanel.AddRange(jViewItem.Followers.Select(item => CreateControl(item, false)));
            _subtasksPanel.AddRange(jViewItem.Subtasks.Select(CreateControl));
        }

        /// <summary>
        /// Clears the JView item.
        /// </summary>
        public void ClearJViewItem()
        {
            // Dropping the item reference makes later handler callbacks that read _jsonObj fail;
            // callers are expected to set a new item before further interaction.
            _jsonObj = null;

            _assigneesPanel.Clear();
            _labelsPanel.Clear();
            _followersPanel.Clear();
            _subtasksPanel.Clear();

            // The popup reference is only reset here when it was still alive; a popup that
            // disposed itself keeps its stale reference until the next popup replaces it.
            if (_popup != null && !_popup.IsDisposed)
            {
                _popup.SafeDispose();
                _popup = null;
            }
        }

        /// <summary>
        /// Gets the width of the internal left panel.
        /// </summary>
        public int LeftPanelWidth
        {
            // Width of the icon-and-caption column: caption left edge plus the widest caption plus
            // 17 scaled pixels of spacing, or -1 before the first Layout has measured the
            // captions.
            get
            {
                if (_maxLblWidth != -1)
                {
                    // Uses the assignees caption's LeftDeep because every caption shares its left
                    // edge.
                    return _assigneesLabel.LeftDeep + _maxLblWidth + HiDpiUtils.ScaleValue(17);
                }
                return -1;
            }
        }

        /// <summary>
        /// The parent control only exists once this container is attached, so the MouseWheel hook
        /// is made here rather than in the constructor.
        /// </summary>
        protected override void ParentControlSet()
        {
            base.ParentControlSet();
            GetParentControl().MouseWheel += OnParentMouseWheel;
        }

        /// <summary>
        /// Closes any open popup when the parent scrolls, because the popup was placed at
        /// coordinates taken when it opened and would otherwise float away from the field it edits.
        /// </summary>
        private void OnParentMouseWheel(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Auto-hide popup when scrolling
            if (_popup != null && !_popup.IsDisposed)
            {
                _popup.SafeDispose();
                _popup = null;
            }
        }

        /// <summary>
        /// Positions every row top to bottom, then sizes the body. Row order matters: each row's
        /// top depends on the bottom of the row above, and a wrapped value panel taller than its
        /// icon row pushes the next row below the panel.
        /// </summary>
        protected override void Layout()
        {
            // Caption widths are measured once and cached; a later font or text change would not
            // be picked up.
            if (_maxLblWidth == -1)
            {
                // The repeat caption is not among these, so its width does not affect the column.
                var labels = new[] {_assigneesLabel, _dueDateLabel, _labelsLabel, _followersLabel, _subtasksLabel};
                _maxLblWidth = labels.Max(ctrl => ctrl.Width);
            }

            // Both gaps are scaled for high DPI; 23 scaled pixels separate rows and 5 separate an
            // icon from its caption.
            int verticalGap = HiDpiUtils.ScaleValue(23);
            int labelsGap = HiDpiUtils.ScaleValue(5);

            // 01. Assignees

            // 01.01 Icon
            _assigneesIcon.Top = HiDpiUtils.ScaleValue(23) + 2;
            _assigneesIcon.Left = HiDpiUtils.ScaleValue(23);

            // 01.02 Label
            int lblToIconDiffTop = (_assigneesIcon.Height - _assigneesLabel.Height)/2;
            _assigneesLabel.Top = _assigneesIcon.Top + lblToIconDiffTop;
            _assigneesLabel.Left = _assigneesIcon.Right + labelsGap;

            // 01.03 Panel
            int panelLeft = _assigneesLabel.Left + _maxLblWidth + HiDpiUtils.ScaleValue(40);
            int panelLoaderLeft = _assigneesLabel.Left + _maxLblWidth + labelsGap;
            _assigneesPanel.Left = panelLeft;
            // Panels take all remaining width up to MaxWidth; PerformLayout then wraps items
            // inside it and sets the panel height.
            _assigneesPanel.Width = MaxWidth - panelLeft;
            // Counts every control in the panel, and remove buttons are enabled only when that
            // count exceeds one, so a lone assignee cannot be removed from this view.
            int itemsCount = _assigneesPanel.Controls.Count();
            foreach (var ctrl in _assigneesPanel.Controls.OfType<ProducteevContactControl>())
            {
                ctrl.EnableRemove = itemsCount > 1;
            }
            // The panel lays itself out before its Top is set, because the top is centred on the
            // icon using the panel's LineHeight.
            _assigneesPanel.PerformLayout();
            _assigneesPanel.Top = _assigneesIcon.Top + (_assigneesIcon.Height - _assigneesPanel.LineHeight)/2;


            // 01.04 Loader
            _assigneesLoadingCircleImage.Visible = _producteevHandler.IsRunningAssigneesRequests;
            _assigneesLoadingCircleImage.Top = _assigneesLabel.Top - (_assigneesLoadingCircleImage.Height - _assigneesLabel.Height)/2;
            _assigneesLoadingCircleImage.Left = panelLoaderLeft;

            // 02. Due Date
            if (_assigneesIcon.Bottom + verticalGap <= _assigneesPanel.Bottom)
            {
                _dueDateIcon.Top = _assigneesPanel.Bottom + HiDpiUtils.ScaleValue(5);
            }
            else
            {
                _dueDateIcon.Top = _assigneesIcon.Bottom + verticalGap;
            }

            // Icons can differ in width, so each is shifted left by half the difference to share
            // the assignee icon's centre line.
            _dueDateIcon.Left = _assigneesIcon.Left - (_dueDateIcon.Width - _assigneesIcon.Width)/2;
            _dueDateLabel.Top = _dueDateIcon.Top + lblToIconDiffTop;
            _dueDateLabel.Left = _assigneesLabel.Left;
            _dueDateDateLabel.Top = _dueDateLabel.Top;
            _dueDateDateLabel.Left = panelLeft + 2;
            _dueDateDateLabel.MaxWidth = MaxWidth - _dueDateDateLabel.Left;
            // The date link is disabled while a schedule or repeat update is in flight, so a
            // second edit cannot start on top of an unfinished one.
            _dueDateDateLabel.Enabled = !_producteevHandler.IsUpdatingSchedule && !_producteevHandler.IsUpdatingRepeat;
            _dueDateDateLabel.PerformLayout();

            _dueDateLoadingCircleImage.Top = _dueDateLabel.Top - (_dueDateLoadingCircleImage.Height - _dueDateLabel.Height)/2;
            _dueDateLoadingCircleImage.Left = panelLoaderLeft;
            _dueDateLoadingCircleImage.Visible = _producteevHandler.IsUpdatingSchedule;

            // The repeat row is laid out only while visible (a schedule exists); otherwise the
            // labels row moves up directly under the due date row.
            if (_repeatIcon.Visible)
            {
                // 03. Repeat
                _repeatIcon.Top = _dueDateIcon.Bottom + verticalGap;
                _repeatIcon.Left = _assigneesIcon.Left - (_repeatIcon.Width - _assigneesIcon.Width)/2;
                _repeatLabel.Top = _repeatIcon.Top + lblToIconDiffTop;
                _repeatLabel.Left = _assigneesLabel.Left;
                _repeatValueLabel.Top = _repeatLabel.Top;
                _repeatValueLabel.Left = panelLeft + 2;
                _repeatValueLabel.MaxWidth = MaxWidth - _repeatValueLabel.Left;
                // Uses the same in-flight rule as the due date link, since schedule and repeat
                // changes affect each other.
                _repeatValueLabel.Enabled = !_producteevHandler.IsUpdatingSchedule && !_producteevHandler.IsUpdatingRepeat;
                _repeatValueLabel.PerformLayout();

                _repeatLoadingCircleImage.Top = _repeatLabel.Top - (_repeatLoadingCircleImage.Height - _repeatLabel.Height)/2;
                _repeatLoadingCircleImage.Left = panelLoaderLeft;
                _repeatLoadingCircleImage.Visible = _producteevHandler.IsUpdatingRepeat;

                _labelsIcon.Top = _repeatIcon.Bottom + verticalGap;
            }
            else
            {
                _labelsIcon.Top = _dueDateIcon.Bottom + verticalGap;
            }

            // 04. Labels
            _labelsIcon.Left = _assigneesIcon.Left - (_labelsIcon.Width - _assigneesIcon.Width)/2;
            _labelsLabel.Top = _labelsIcon.Top + lblToIconDiffTop;
            _labelsLabel.Left = _assigneesLabel.Left;
            _labelsPanel.Left = panelLeft;
            _labelsPanel.Width = MaxWidth - panelLeft;
            _labelsPanel.PerformLayout();
            _labelsPanel.Top = _labelsIcon.Top + (_labelsIcon.Height - _labelsPanel.LineHeight)/2;

            _labelsLoadingCircleImage.Visible = _producteevHandler.IsRunningLabelsRequests;
            _labelsLoadingCircleImage.Top = _labelsLabel.Top - (_labelsLoadingCircleImage.Height - _labelsLabel.Height)/2;
            _labelsLoadingCircleImage.Left = panelLoaderLeft;

            // 05. Followers
            if (_labelsIcon.Bottom + verticalGap <= _labelsPanel.Bottom)
            {
                _followersIcon.Top = _labelsPanel.Bottom + HiDpiUtils.ScaleValue(5);
            }
            else
            {
                _followersIcon.Top = _labelsIcon.Bottom + verticalGap;
            }
            
            _followersIcon.Left = _assigneesIcon.Left - (_followersIcon.Width - _assigneesIcon.Width)/2;
            _followersLabel.Top = _followersIcon.Top + lblToIconDiffTop;
            _followersLabel.Left = _assigneesLabel.Left;
            _followersPanel.Left = panelLeft;
            _followersPanel.Width = MaxWidth - panelLeft;
            _followersPanel.PerformLayout();
            _followersPanel.Top = _followersIcon.Top + (_followersIcon.Height - _followersPanel.LineHeight)/2;

            _followersLoadingCircleImage.Visible = _producteevHandler.IsRunningFollowersRequests;
            _followersLoadingCircleImage.Top = _followersLabel.Top - (_followersLoadingCircleImage.Height - _followersLabel.Height)/2;
            _followersLoadingCircleImage.Left = panelLoaderLeft;

            // 06. Subtasks
            if (_followersIcon.Bottom + verticalGap <= _followersPanel.Bottom)
            {
                _subtasksIcon.Top = _followersPanel.Bottom + HiDpiUtils.ScaleValue(5);
            }
            else
            {
                _subtasksIcon.Top = _followersIcon.Bottom + verticalGap;
            }
            _subtasksIcon.Left = _assigneesIcon.Left - (_subtasksIcon.Width - _assigneesIcon.Width)/2;
            _subtasksLabel.Top = _subtasksIcon.Top + lblToIconDiffTop;
            _subtasksLabel.Left = _assigneesLabel.Left;
            _subtasksPanel.Left = panelLeft;
            _subtasksPanel.Width = MaxWidth - panelLeft;
            _subtasksPanel.PerformLayout();
            _subtasksPanel.Top = _subtasksIcon.Top + (_subtasksIcon.Height - _subtasksPanel.LineHeight)/2;

            _subtasksLoadingCircleImage.Visible = _producteevHandler.IsRunningSubtasksRequests;
            _subtasksLoadingCircleImage.Top = _subtasksLabel.Top - (_subtasksLoadingCircleImage.Height - _subtasksLabel.Height)/2;
            _subtasksLoadingCircleImage.Left = panelLoaderLeft;

            // 07. Body size
            int maxWidth = 0;
            maxWidth = Math.Max(maxWidth, _assigneesPanel.Right);
            maxWidth = Math.Max(maxWidth, _dueDateDateLabel.Right);
            maxWidth = Math.Max(maxWidth, _labelsPanel.Right);
            maxWidth = Math.Max(maxWidth, _followersPanel.Right);
            maxWidth = Math.Max(maxWidth, _subtasksPanel.Right);

            // Height includes one trailing row gap under the subtasks panel.
            Height = _subtasksPanel.Bottom + verticalGap;
            // MaxWidth of 0 or less is treated as unlimited, so the width is then just the widest
            // right edge. Example: MaxWidth 400, right edge 520 gives 400.
            Width = Math.Min(MaxWidth > 0 ? MaxWidth : int.MaxValue, maxWidth);
        }

        /// <summary>
        /// Writes the due date text and shows the repeat row only when a schedule exists, since a
        /// repeat without a due date is not offered.
        /// </summary>
        private void UpdateScheduleUi(TaskSchedule taskSchedule)
        {
            if (taskSchedule != null)
            {
                // Combines the date part and the time of day into one DateTime and formats it with
                // the standard "f" pattern (full date, short time) in the current culture.
                _dueDateDateLabel.Text = (taskSchedule.When + taskSchedule.Time).ToString("f");
            }
            else
            {
                _dueDateDateLabel.Text = OStrings.O_JView_Producteev_NoDueDate_Label;
            }
            SetRepeatVisible(taskSchedule != null);
            _dueDateDateLabel.PerformLayout();
        }

        #region Events

        /// <summary>
        /// Opens the label picker excluding labels already shown, then adds the chosen label at
        /// once and removes it again if the handler reports failure.
        /// </summary>
        private void OnAddLabelClick(LightComponent control, LightMouseEventArgs args)
        {
            if (!_producteevHandler.ValidatePermissions(ProducteevTaskPermissions.UpdateLabels))
            {
                return;
            }
            // Items already in the panel are passed as a filter so the picker does not offer
            // duplicates.
            ProducteevLabel[] filterItems = _labelsPanel.Controls.OfType<ProducteevLabelControl>().Select(ctrl => ctrl.Item).ToArray();
            ShowAddTaskFieldPopup(_labelsPanel, filterItems, control, ProducteevSearchType.Labels, item =>
            {
                var label = (ProducteevLabel) item;

                // The control is added before the server call so the user sees the change
                // immediately; the callback undoes it on failure.
                var labelCtrl = CreateControl(label);
                _labelsPanel.Add(labelCtrl);
                _producteevHandler.AddLabel(label, succeed =>
                {
                    if (!succeed)
                    {
                        _labelsPanel.Remove(labelCtrl);
                        labelCtrl.SafeDispose();
                    }
                    // InvalidateLayout runs both in the callback and right after the call so the
                    // layout reflects the optimistic add now and the final result later.
                    InvalidateLayout();
                });
                InvalidateLayout();
            });
        }

        private void OnAddAssigneeClick(LightComponent control, LightMouseEventArgs args)
        {
            if (!_producteevHandler.ValidatePermissions(ProducteevTaskPermissions.UpdateAssignees))
            {
                return;
            }
            // Only existing assignees are filtered out; current followers are captured now so the
            // selection callback can decide whether to add the new assignee as a follower too.
            ProducteevContact[] filterItems = _assigneesPanel.Controls.OfType<ProducteevContactControl>().Select(ctrl => ctrl.Item).ToArray();
            var followers = _followersPanel.Controls.OfType<ProducteevContactControl>().ToArray();
            ShowAddTaskFieldPopup(_assigneesPanel, filterItems, control, ProducteevSearchType.Assignees, item =>
            {
                var assignee = (ProducteevContact) item;

                var assigneeCtrl = CreateControl(assignee, true);
                LightContainer followerCtrl = null;
                // An assignee not yet following is added to the followers panel as well;
                // followerCtrl stays null when the person already follows, so the rollback removes
                // only what was added here.
                if (followers.All(ctrl => ctrl.Item.Id != assignee.Id))
                {
                    followerCtrl = CreateControl(assignee, false);
                    _followersPanel.Add(followerCtrl);
                }
                _assigneesPanel.Add(assigneeCtrl);
                _producteevHandler.AddAssignee(assignee, succeed =>
                {
                    if (!succeed)
                    {
                        // On failure both the assignee control and any follower control added
                        // alongside it are removed and disposed.
                        _assigneesPanel.Remove(assigneeCtrl);
                        assigneeCtrl.SafeDispose();
                        if (followerCtrl != null)
                        {
                            _followersPanel.Remove(followerCtrl);
                            followerCtrl.SafeDispose();
                        }
                    }
                    InvalidateLayout();
                });
                InvalidateLayout();
            });
        }

        /// <summary>
        /// Same flow as adding a label, for followers; the picker is told to search followers.
        /// </summary>
        private void OnAddFollowerClick(LightComponent control, LightMouseEventArgs args)
        {
            if (!_producteevHandler.ValidatePermissions(ProducteevTaskPermissions.UpdateFollowers))
            {
                return;
            }
            ProducteevContact[] filterItems = _followersPanel.Controls.OfType<ProducteevContactControl>().Select(ctrl => ctrl.Item).ToArray();
            ShowAddTaskFieldPopup(_followersPanel, filterItems, control, ProducteevSearchType.Followers, item =>
            {
                var follower = (ProducteevContact) item;

                var followerCtrl = CreateControl(follower, false);
                _followersPanel.Add(followerCtrl);
                _producteevHandler.AddFollower(follower, succeed =>
                {
                    if (!succeed)
                    {
                        _followersPanel.Remove(followerCtrl);
                        followerCtrl.SafeDispose();
                    }
                    InvalidateLayout();
                });
                InvalidateLayout();
            });
        }

        /// <summary>
        /// Opens an empty text popup sized to the space right of the add link, and on confirm shows
        /// a placeholder subtask until the server returns the real one.
        /// </summary>
        private void OnAddSubtaskClick(LightComponent control, LightMouseEventArgs args)
        {
            if (!_producteevHandler.ValidatePermissions(ProducteevTaskPermissions.UpdateSubtasks))
            {
                return;
            }
            // Width is the panel width minus the link's left position, so the popup does not
            // extend past the panel.
            ShowSubtaskTitlePopup(control, _subtasksPanel.Width - control.Left, null, false, text =>
            {
                // Placeholder with an empty id and status 1 so it can be shown before the server
                // assigns an id.
                var subtaskControl = (ProdcuteevSubtaskControl) CreateControl(new ProducteevSubtask(string.Empty, text, 1));
                _subtasksPanel.Add(subtaskControl);
                _producteevHandler.CreateSubtask(text, serverSubtask =>
                {
                    // A null result means creation failed; otherwise the placeholder's item is
                    // replaced by the server subtask, which carries the real id later edits need.
                    if (serverSubtask == null)
                    {
                        _subtasksPanel.Remove(subtaskControl);
                        subtaskControl.SafeDispose();
                    }
                    else
                    {
                        subtaskControl.Item = serverSubtask;
                    }
                    InvalidateLayout();
                });
                InvalidateLayout();
            });
        }

        /// <summary>
        /// Shared picker for assignees, followers and labels. Does nothing while the handler has
        /// updates paused. The provider is chosen by the network id of the task's project, so the
        /// search runs against the right network.
        /// </summary>
        private void ShowAddTaskFieldPopup(LightLayoutPanel panel, IEnumerable<ProducteevObjectBase> filterItems, LightComponent control, ProducteevSearchType searchType,
            Action<ProducteevObjectBase> onItemSelected)
        {
            if (_producteevHandler.UpdatesPaused)
            {
                return;
            }
            // Get the project and network ids from the JSON
            JsonObject project = _jsonObj.Json["task"]["project"];
            JsonObject network = project["network"];
            var projectId = project.GetString("id");
            var networkId = network.GetString("id");

            Control parent = GetParentControl();
            // Any open popup is closed first so only one exists at a time.
            if (_popup != null && !_popup.IsDisposed)
            {
                _popup.SafeDispose();
            }

            var popup = new ProducteevAutoCompletePopup(parent.Handle, OutlookContext.Context.ProducteevManager.GetProviderById(networkId), searchType, false)
            {
                ItemsToFilter = filterItems,
                ProjectId = projectId
            };
            // The caller's callback receives the chosen item; it is responsible for casting to the
            // concrete type and updating the panel.
            popup.ItemsSelected += onItemSelected;
            _popup = popup;

            // Narrows the popup to the room between the clicked link and the panel's right edge,
            // never widening it.
            _popup.Width = Math.Min(_popup.Width, panel.Width - control.Left);
            // Centres the popup vertically on the clicked control using scroll-adjusted
            // coordinates. Example: popup 30 high, control 20 high gives a top 5 pixels above the
            // control.
            _popup.ShowPopup(parent, control.LeftDeepScroll, control.TopDeepScroll - (_popup.Height - control.Height)/2);
            _popup.Focus();
        }

        /// <summary>
        /// Shared text popup for creating and renaming subtasks. text is null for a new subtask and
        /// the current title for a rename; closeOnFinish is passed through to the popup.
        /// </summary>
        private void ShowSubtaskTitlePopup(LightComponent control, int popupWidth, string text, bool closeOnFinish, Action<string> onFinished)
        {
            if (_producteevHandler.UpdatesPaused)
            {
                return;
            }
            Control parent = GetParentControl();
            if (_popup != null && !_popup.IsDisposed)
            {
                _popup.SafeDispose();
            }

            var popup = new TextBoxPopup(parent.Handle, text, false, onFinished) { CloseOnFinish = closeOnFinish };
            _popup = popup;

            _popup.Width = popupWidth;
            // When editing an existing title in a control taller than the popup, the popup grows
            // to the control's height plus 6 scaled pixels so it covers the item being edited.
            if (!text.IsNullOrEmpty() && control.Height > _popup.Height)
            {
                _popup.Height = control.Height + HiDpiUtils.ScaleValue(6);
            }
            _popup.ShowPopup(parent, control.LeftDeepScroll, control.TopDeepScroll - (_popup.Height - control.Height)/2);
        }

        /// <summary>
        /// Removes the label control at once and disposes it; if the server call fails a fresh
        /// control is created for the same label and added back.
        /// </summary>
        private void OnLabelRemoveClick(ProducteevLabelControl control, ProducteevLabel label)
        {
            // Removal is refused when the user lacks permission or updates are paused; in that
            // case the control stays in place.
            if (!_producteevHandler.ValidatePermissions(ProducteevTaskPermissions.UpdateLabels) || _producteevHandler.UpdatesPaused)
            {
                return;
            }
            _labelsPanel.Remove(control);
            control.SafeDispose();
            _producteevHandler.RemoveLabel(label, succeed =>
            {
                if (!succeed)
                {
                    // The disposed control cannot be reused, so a new one is built, which also
                    // rewires its remove handler.
                    var labelCtrl = CreateControl(label);
                    _labelsPanel.Add(labelCtrl);
                }
                InvalidateLayout();
            });
            InvalidateLayout();
        }

        /// <summary>
        /// Same optimistic removal as for labels. Layout keeps the remove button disabled when only
        /// one assignee remains.
        /// </summary>
        private void OnAssigneeRemoveClick(ProducteevContactControl control, ProducteevContact assignee)
        {
            if (!_producteevHandler.ValidatePermissions(ProducteevTaskPermissions.UpdateAssignees) || _producteevHandler.UpdatesPaused)
            {
                return;
            }
            _assigneesPanel.Remove(control);
            control.SafeDispose();
            _producteevHandler.RemoveAssignee(assignee, succeed =>
            {
                if (!succeed)
                {
                    var assigneeCtrl = CreateControl(assignee, true);
                    _assigneesPanel.Add(assigneeCtrl);
                }
                InvalidateLayout();
            });
            InvalidateLayout();
        }

        /// <summary>
        /// Same optimistic removal as for labels, for followers.
        /// </summary>
        private void OnFollowerRemoveClick(ProducteevContactControl control, ProducteevContact follower)
        {
            if (!_producteevHandler.ValidatePermissions(ProducteevTaskPermissions.UpdateFollowers) || _producteevHandler.UpdatesPaused)
            {
                return;
            }
            _followersPanel.Remove(control);
            control.SafeDispose();
            _producteevHandler.RemoveFollower(follower, succeed =>
            {
                if (!succeed)
                {
                    var followerCtrl = CreateControl(follower, false);
                    _followersPanel.Add(followerCtrl);
                }
                InvalidateLayout();
            });
            InvalidateLayout();
        }

        /// <summary>
        /// Dispatches a subtask control's action code: 1 toggles status, 2 edits the title, 3
        /// deletes; any other code is ignored. Permission and pause checks cover all three.
        /// </summary>
        private void OnSubtaskActionClick(LightComponent control, ProdcuteevSubtaskControl subtaskControl, int actionCode)
        {
            if (!_producteevHandler.ValidatePermissions(ProducteevTaskPermissions.UpdateSubtasks) || _producteevHandler.UpdatesPaused)
            {
                return;
            }

            switch (actionCode)
            {
            case 1:
                ToggleSubtaskStatus(subtaskControl);
                break;
            case 2:
                EditSubtaskTitle(control, subtaskControl);
                break;
            case 3:
                DeleteSubtask(subtaskControl);
                break;
            }
        }

        /// <summary>
        /// Flips the status locally, disables the control while the request runs, and then shows
        /// the server's subtask or restores the previous one on failure.
        /// </summary>
        private void ToggleSubtaskStatus(ProdcuteevSubtaskControl subtaskControl)
        {
            ProducteevSubtask previousItem = subtaskControl.Item;
            // (Status + 1) % 2 maps 0 to 1 and 1 to 0; any other value also lands on 0 or 1, for
            // example 2 becomes 1.
            subtaskControl.Item = new ProducteevSubtask(previousItem.Id, previousItem.Name, (previousItem.Status + 1)%2);
            subtaskControl.Enabled = false;
            // Null name means the title is left unchanged; only the status is sent.
            _producteevHandler.UpdateSubtask(previousItem.Id, null, subtaskControl.Item.Status, serverSubtask =>
            {
                subtaskControl.Item = serverSubtask ?? previousItem;
                InvalidateLayout();
            });
            InvalidateLayout();
        }

        /// <summary>
        /// Opens the title popup over the subtask, prefilled with its name and closing when
        /// finished; the server is only called when the title actually changed.
        /// </summary>
        private void EditSubtaskTitle(LightComponent control, ProdcuteevSubtaskControl subtaskControl)
        {
            ShowSubtaskTitlePopup(control, control.Width, subtaskControl.Item.Name, true, text =>
            {
                ProducteevSubtask previousItem = subtaskControl.Item;
                // Skips the update when the text equals the current name either as typed or after
                // trimming. Example: name "Buy milk" and input "Buy milk " trims to the same
                // value, so nothing is sent; the untrimmed text is what gets sent otherwise.
                if (previousItem.Name != text && previousItem.Name != text.Trim())
                {
                    subtaskControl.Item = new ProducteevSubtask(previousItem.Id, text, previousItem.Status);
                    subtaskControl.Enabled = false;
                    // Null status means only the title is sent.
                    _producteevHandler.UpdateSubtask(previousItem.Id, text, null, serverSubtask =>
                    {
                        subtaskControl.Item = serverSubtask ?? previousItem;
                        InvalidateLayout();
                    });
                    InvalidateLayout();
                }
            });
        }

        /// <summary>
        /// Asks for confirmation, then removes the subtask from view before the server call; on
        /// failure a new control for the same item is added back.
        /// </summary>
        private void DeleteSubtask(ProdcuteevSubtaskControl subtaskControl)
        {
            if (MessageBox.ShowQuestionYesNo(OStrings.O_Producteev_JView_DeleteSubtaskQuestion))
            {
                // The item is captured before disposal so it can be used for the server call and
                // for rebuilding the control.
                ProducteevSubtask item = subtaskControl.Item;
                _subtasksPanel.Remove(subtaskControl);
                subtaskControl.SafeDispose();
                _producteevHandler.DeleteSubtask(item.Id, succeed =>
                {
                    if (!succeed)
                    {
                        var subtaskCtrl = CreateControl(item);
                        _subtasksPanel.Add(subtaskCtrl);
                    }
                    InvalidateLayout();
                });
                InvalidateLayout();
            }
        }

        /// <summary>
        /// Opens the schedule popup for the current schedule, with OnScheduleRemove for clearing
        /// and OnSetSchedule for a new value.
        /// </summary>
        private void OnDueDateClick(LightComponent control, LightMouseEventArgs args)
        {
            if (!_producteevHandler.ValidatePermissions(ProducteevTaskPermissions.UpdateSchedule))
            {
                return;
            }
            if (_producteevHandler.UpdatesPaused)
            {
                return;
            }
            Control parent = GetParentControl();
            if (_popup != null && !_popup.IsDisposed)
            {
                _popup.SafeDispose();
            }
            _popup = new ScheduleTaskPopup(parent.Handle, _jsonObj.Schedule, OnScheduleRemove, OnSetSchedule);
            // Placed at the link's top-left, not centred, unlike the text and picker popups.
            _popup.ShowPopup(parent, control.LeftDeepScroll, control.TopDeepScroll);
        }

        /// <summary>
        /// idx tells which linked part of the repeat text was clicked: 0 is the repeat type and 1
        /// is the repeat value; other indexes are ignored.
        /// </summary>
        private void OnRepeatClick(LightLabelLinkLabel control, int idx, LightMouseEventArgs args)
        {
            if (!_producteevHandler.ValidatePermissions(ProducteevTaskPermissions.UpdateSchedule))
            {
                return;
            }
            if (_producteevHandler.UpdatesPaused)
            {
                return;
            }
            if (idx == 0)
            {
                EditRepeatType(control);
            }
            else if (idx == 1)
            {
                EditRepeatValue(control, args);
            }
        }

        /// <summary>
        /// Shows a dropdown of repeat types. Picking a different type resets the value to that
        /// type's default, updates the label at once, and restores both the old type and value if
        /// the handler fails.
        /// </summary>
        private void EditRepeatType(LightLabelLinkLabel control)
        {
            Control parent = GetParentControl();
            if (_popup != null && !_popup.IsDisposed)
            {
                _popup.SafeDispose();
            }
            var popup = new PopupListDropDown<string>((idx, repeatType) =>
            {
                // The option's index is cast to TaskRepeat, so the options array below must list
                // the types in the enum's numeric order.
                var newRepeat = (TaskRepeat) idx;
                TaskRepeat previousRepeat = _jsonObj.RepeatType;
                string previousRepeatValue = _jsonObj.RepeatValue;
                // Choosing the type already set does nothing and sends no request.
                if (newRepeat != previousRepeat)
                {
                    // Reset the repeat value
                    string newRepeatValue = GetDefaultRepeatValue(newRepeat);
                    UpdateRepeatUi(newRepeat, newRepeatValue);
                    _producteevHandler.UpdateTaskRepeat(newRepeat, newRepeatValue, succeed =>
                    {
                        if (!succeed)
                        {
                            UpdateRepeatUi(previousRepeat, previousRepeatValue);
                        }
                        InvalidateLayout();
                    });
                    InvalidateLayout();
                }
            });
            var options = new[]
            {
                OStrings.P_TaskRepeat_Never,
                OStrings.P_TaskRepeat_Daily,
                OStrings.P_TaskRepeat_Periodically,
                OStrings.P_TaskRepeat_Weekly,
                OStrings.P_TaskRepeat_Monthly,
                OStrings.P_TaskRepeat_Yearly
            };
            popup.SetOptions(options);

            _popup = popup;
            _popup.ShowPopup(parent, control.LeftDeep, control.BottomDeepScroll);
        }

        /// <summary>
        /// Opens the value editor that matches the current repeat type. Never, Daily and Yearly
        /// have no editable value, so no popup opens and _popup is left null.
        /// </summary>
        private void EditRepeatValue(LightLabelLinkLabel control, LightMouseEventArgs args)
        {
            Control parent = GetParentControl();
            if (_popup != null && !_popup.IsDisposed)
            {
                _popup.SafeDispose();
            }
            _popup = null;

            int topToUse = control.BottomDeepScroll;
            // By default the popup opens under the label, 15 pixels left of the click point.
            int leftToUse = args.X - 15;
            bool requiresFocus = false;
            TaskRepeat taskRepeat = _jsonObj.RepeatType;
            if (taskRepeat == TaskRepeat.Weekly)
            {
                _popup = GetEditWeeklyRepeatValuePopup();
            }
            else if (taskRepeat == TaskRepeat.Monthly)
            {
                _popup = GetEditMonthlyRepeatValuePopup();
            }
            else if (taskRepeat == TaskRepeat.Periodically)
            {
                _popup = GetEditPeriodicallyRepeatValuePopup(parent);
                // The numeric popup is centred vertically on the label instead, 5 pixels left of
                // the click, and takes focus so the value can be typed at once.
                topToUse = control.TopDeepScroll - (_popup.Height - control.Height)/2;
                leftToUse = args.X - 5;
                requiresFocus = true;
            }

            if (_popup != null)
            {
                _popup.ShowPopup(parent, leftToUse, topToUse);
                if (requiresFocus)
                {
                    _popup.Focus();
                }
            }
        }

        /// <summary>
        /// Numeric editor for a periodic repeat, limited to 1 to 1000 days; a missing or
        /// non-numeric stored value starts it at 1.
        /// </summary>
        private NumericUpDownPopup GetEditPeriodicallyRepeatValuePopup(Control parent)
        {
            int currentDays;
            if (!int.TryParse(_jsonObj.RepeatValue, out currentDays))
            {
                currentDays = 1;
            }
            var popup = new NumericUpDownPopup(parent.Handle, 1, 1000, currentDays, newValue =>
            {
                // The number is written with the invariant culture so the stored value never
                // depends on the user's locale digits or separators.
                ExecuteRepeatValueUpdate(newValue.ToString(CultureInfo.InvariantCulture));
            });
            return popup;
        }

        /// <summary>
        /// Day-of-week picker whose stored value is the one-based index: Monday is "1" through
        /// Sunday "7"; the options must stay in this order for that mapping to hold.
        /// </summary>
        private PopupListDropDown<string> GetEditWeeklyRepeatValuePopup()
        {
            var popup = new PopupListDropDown<string>((idx, repeatValue) =>
            {
                string newRepeatValue = (idx + 1).ToString(CultureInfo.InvariantCulture);
                ExecuteRepeatValueUpdate(newRepeatValue);
            });

            var options = new[]
            {
                GStrings.DayOfWeek_Monday,
                GStrings.DayOfWeek_Tuesday,
                GStrings.DayOfWeek_Wednesday,
                GStrings.DayOfWeek_Thursday,
                GStrings.DayOfWeek_Friday,
                GStrings.DayOfWeek_Saturday,
                GStrings.DayOfWeek_Sunday
            };
            popup.SetOptions(options);
            return popup;
        }

        /// <summary>
        /// Day-of-month picker offering the 1st to the 28th plus a last-day option; indexes 0 to 27
        /// store "1" to "28".
        /// </summary>
        private PopupListDropDown<string> GetEditMonthlyRepeatValuePopup()
        {
            var popup = new PopupListDropDown<string>((idx, repeatValue) =>
            {
                string newRepeatValue = (idx + 1).ToString(CultureInfo.InvariantCulture);
                // Index 28 is the 29th entry, the last-day option, stored as "L" instead of "29".
                if (idx == 28) // "Last day of month" option index
                {
                    newRepeatValue = "L";
                }
                ExecuteRepeatValueUpdate(newRepeatValue);
            });
            var options = new[]
            {
                GStrings.DayOfMonth_1st, GStrings.DayOfMonth_2nd, GStrings.DayOfMonth_3rd, GStrings.DayOfMonth_4th, GStrings.DayOfMonth_5th,
                GStrings.DayOfMonth_6th, GStrings.DayOfMonth_7th, GStrings.DayOfMonth_8th, GStrings.DayOfMonth_9th, GStrings.DayOfMonth_10th, GStrings.DayOfMonth_11th, GStrings.DayOfMonth_12th, GStrings.DayOfMonth_13th, GStrings.DayOfMonth_14th, GStrings.DayOfMonth_15th,
                GStrings.DayOfMonth_16th, GStrings.DayOfMonth_17th, GStrings.DayOfMonth_18th, GStrings.DayOfMonth_19th, GStrings.DayOfMonth_20th, GStrings.DayOfMonth_21st, GStrings.DayOfMonth_22nd, GStrings.DayOfMonth_23rd, GStrings.DayOfMonth_24th,
                GStrings.DayOfMonth_25th, GStrings.DayOfMonth_26th, GStrings.DayOfMonth_27th, GStrings.DayOfMonth_28th, OStrings.P_DayOfMonth_LastDay
            };
            popup.SetOptions(options);
            return popup;
        }

        /// <summary>
        /// Sends a new value for the current repeat type after showing it; equal values are
        /// ignored. On failure the label returns to the previous value with the type unchanged.
        /// </summary>
        private void ExecuteRepeatValueUpdate(string newRepeatValue)
        {
            string previousRepeatValue = _jsonObj.RepeatValue;
            if (previousRepeatValue != newRepeatValue)
            {
                TaskRepeat repeatType = _jsonObj.RepeatType;
                UpdateRepeatUi(repeatType, newRepeatValue);
                _producteevHandler.UpdateTaskRepeat(repeatType, newRepeatValue, succeed =>
                {
                    if (!succeed)
                    {
                        UpdateRepeatUi(repeatType, previousRepeatValue);
                    }
                    InvalidateLayout();
                });
                InvalidateLayout();
            }
        }

        /// <summary>
        /// Removing the schedule is treated as setting it to null.
        /// </summary>
        private void OnScheduleRemove()
        {
            OnSetSchedule(null);
        }

        private void OnSetSchedule(TaskSchedule schedule)
        {
            UpdateSchedule(schedule);
        }

        /// <summary>
        /// Applies a new or cleared schedule locally, then asks the handler to save it. The
        /// previous schedule and repeat settings are captured first so all three can be restored if
        /// the save fails.
        /// </summary>
        private void UpdateSchedule(TaskSchedule schedule)
        {
            TaskSchedule previousSchedule = _jsonObj.Schedule;
            UpdateScheduleUi(schedule);
            TaskRepeat previousRepeat = _jsonObj.RepeatType;
            string previousRepeatValue = _jsonObj.RepeatValue;
            // Only a switch between having and not having a schedule changes the repeat row;
            // moving an existing date to another date keeps the repeat settings as they are.
            if (previousSchedule == null || schedule == null)
            {
                SetRepeatVisible(schedule != null);
                if (schedule != null)
                {
                    // A newly added schedule starts with the repeat shown as Never; only the
                    // schedule itself is sent to the handler.
                    UpdateRepeatUi(TaskRepeat.Never, null);
                }
            }
            _producteevHandler.UpdateTaskSchedule(schedule, succeed =>
            {
                if (!succeed)
                {
                    UpdateScheduleUi(previousSchedule);
                    SetRepeatVisible(previousSchedule != null);
                    UpdateRepeatUi(previousRepeat, previousRepeatValue);
                }
                InvalidateLayout();
            });
            InvalidateLayout();
        }

        #endregion

        #region Fields utils

        /// <summary>
        /// Builds a label item control and wires its remove button; used for initial fill, picker
        /// adds and rollbacks alike so every label control gets the handler.
        /// </summary>
        private LightContainer CreateControl(ProducteevLabel label)
        {
            var ctrl = new ProducteevLabelControl(label);
            ctrl.RemoveClick += OnLabelRemoveClick;
            return ctrl;
        }

        /// <summary>
        /// Builds a subtask control and wires its action codes to OnSubtaskActionClick.
        /// </summary>
        private LightContainer CreateControl(ProducteevSubtask subtask)
        {
            var ctrl = new ProdcuteevSubtaskControl(subtask);
            ctrl.ActionClick += OnSubtaskActionClick;
            return ctrl;
        }

        /// <summary>
        /// The same contact control type serves both panels; the flag picks whether removal goes
        /// through the assignee or follower handler.
        /// </summary>
        private LightContainer CreateControl(ProducteevContact contact, bool assignee)
        {
            var ctrl = new ProducteevContactControl(contact);
            if (assignee)
            {
                ctrl.RemoveClick += OnAssigneeRemoveClick;
            }
            else
            {
                ctrl.RemoveClick += OnFollowerRemoveClick;
            }
            return ctrl;
        }

        /// <summary>
        /// Toggles the icon, caption and value of the repeat row together; Layout checks only the
        /// icon's visibility to decide whether to place the row.
        /// </summary>
        private void SetRepeatVisible(bool visible)
        {
            _repeatIcon.Visible = visible;
            _repeatLabel.Visible = visible;
            _repeatValueLabel.Visible = visible;
        }

        /// <summary>
        /// Rebuilds the repeat link text from a type and its value. The format's arguments become
        /// the clickable parts, which OnRepeatClick tells apart by index.
        /// </summary>
        private void UpdateRepeatUi(TaskRepeat recurringType, string recurringValue)
        {
            switch (recurringType)
            {
            case TaskRepeat.Periodically:
                _repeatValueLabel.SetText(OStrings.P_TaskRepeat_PeriodicallyFormat,
                    new[] {OStrings.P_TaskRepeat_Periodically, recurringValue});
                break;

            case TaskRepeat.Daily:
                _repeatValueLabel.SetText("{0}", new[] {OStrings.P_TaskRepeat_Daily});
                break;

            case TaskRepeat.Weekly:
                // Falls back to Monday when the value does not map to a day, matching the weekly
                // default value "1".
                string fromDayOfWeek = ProducteevUiUtils.GetDayOfWeek(recurringValue) ?? GStrings.DayOfWeek_Monday;
                _repeatValueLabel.SetText(OStrings.P_TaskRepeat_WeeklyFormat, new[] {OStrings.P_TaskRepeat_Weekly, fromDayOfWeek});
                break;

            case TaskRepeat.Monthly:
                // Falls back to the 1st when the value does not map to a day, matching the monthly
                // default value "1".
                string fromDayOfMonth = ProducteevUiUtils.GetDayOfMonth(recurringValue) ?? GStrings.DayOfMonth_1st;
                _repeatValueLabel.SetText(OStrings.P_TaskRepeat_MonthlyFormat, new[] {OStrings.P_TaskRepeat_Monthly, fromDayOfMonth});
                break;

            case TaskRepeat.Yearly:
                // Yearly repeats show the month and day of the current schedule, so this case
                // needs _jsonObj and its Schedule to be set.
                DateTime formattedDate = _jsonObj.Schedule.When.Date;
                // Formats the date into the string while passing "{0}" back in as the first
                // argument, so the result still contains a {0} placeholder for SetText to turn
                // into the repeat-type link. Example: a format "{0} on {1}" becomes "{0} on "
                // followed by the month-day text.
                string yearlyFormat = string.Format(OStrings.P_TaskRepeat_YearlyFormat, "{0}", formattedDate.ToString("m"));
                _repeatValueLabel.SetText(yearlyFormat, new[] { OStrings.P_TaskRepeat_Yearly});
                break;

            // Never and any unknown type show the "never" text as the only link.
            default:
                _repeatValueLabel.SetText("{0}", new[] {OStrings.P_TaskRepeat_Never});
                break;
            }
            _repeatValueLabel.PerformLayout();
        }

        /// <summary>
        /// Default value when the repeat type changes: "1" for Periodically (every 1 day), Weekly
        /// (Monday) and Monthly (the 1st), and null for types without a value.
        /// </summary>
        private static string GetDefaultRepeatValue(TaskRepeat recurringType)
        {
            string newRepeatValue = null;
            if (recurringType == TaskRepeat.Periodically || recurringType == TaskRepeat.Weekly || recurringType == TaskRepeat.Monthly)
            {
                newRepeatValue = "1";
            }
            return newRepeatValue;
        }

        #endregion
    }
}
