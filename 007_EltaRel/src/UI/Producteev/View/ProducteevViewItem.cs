/*
 * Shows one task as a list row whose task JSON object is kept in Tag. SetData stores that object
 * and fills the child labels: assignees, deadline, title, project, label chips and permissions.
 * SetState and SetPriority write status and priority back into the same object, so IsCompleted and
 * Priority always read the latest values. Layout arranges the children in three text lines with a
 * right-hand column. PaintBackground draws a separator and a hover, selection or fading highlight
 * fill.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CommonUI;
using CommonUI.LightUi;
using SolvaTra.Common.Cache;
using SolvaTra.Common.Objects.Producteev;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common.Strings;
using EltaRel.Properties;

namespace EltaRel.UI.Producteev.View
{
    /// <summary>
    /// Every getter that casts Tag needs SetData to have run first, because only SetData assigns
    /// the task object.
    /// </summary>
    internal sealed class ProducteevViewItem : LightContainer
    {
        readonly LightLabel _statusIcon;
        readonly LightLabel _priorityIcon;
        readonly LightLabelLinkLabel _nameLabel;
        readonly LightLabel _titleLabel;
        readonly LightLabel _projectLabel;
        readonly LightLayoutPanel _labelsPanel;
        readonly LightLabel _timeLabel;
        /// <summary>
        /// The animation and the brush are non-null only between Hightlight and
        /// HighlightAnimationEnd. PaintBackground treats a non-null brush as the signal to draw the
        /// highlight fill.
        /// </summary>
        LightAnimation _highlightAnimation;
        SolidBrush _highlightBrush;
        bool _isHovered;
        bool _isSelected;
        bool _isLast;
        #region Properties
        public bool IsCompleted
        {
            // A status of 0 means completed. A missing status reads as 1, so a task without the
            // field counts as open.
            get { return ((JsonObject)Tag).TryGetInteger("status", 1) == 0; }
        }

        public int Priority
        {
            // A missing priority reads as 0, which UpdatePriorityImageVisibility treats as no
            // priority.
            get { return ((JsonObject)Tag).TryGetInteger("priority", 0); }
        }

        public bool CanEditStatus
        {
            // True only when SetPermission found the status change allowed.
            get { return _statusIcon.HandleMouse; }
        }

        public bool CanEditPriority
        {
            get { return _priorityIcon.HandleMouse; }
        }
        
        public bool IsHovered
        {
            get { return _isHovered; }
            // The setter refreshes the star, because hovering reveals it even on tasks with
            // priority 0.
            set
            {
                _isHovered = value;
                UpdatePriorityImageVisibility();
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                UpdatePriorityImageVisibility();
            }
        }

        public string TaskId
        {
            get { return ((JsonObject)Tag).GetString("id"); }
        }

        public int PriorityLeftDeep
        {
            get { return _priorityIcon.LeftDeep; }
        }

        public int PriorityBottomDeepScroll
        {
            get { return _priorityIcon.BottomDeepScroll; }
        }

        public bool IsLast
        {
            get { return _isLast; }
            // Only PaintBackground reads this, to skip the separator line, and setting it does not
            // invalidate the row.
            set { _isLast = value; }
        }

        #endregion
        #region Constructor

        public ProducteevViewItem(Control parent)
            : base(parent, true, false)
        {
            _nameLabel = new LightLabelLinkLabel(RenderUtils.Segoe9, RenderUtils.BlackColor, RenderUtils.Segoe9,
                                                 RenderUtils.LinkBlueColor);
            _nameLabel.HoverFont = RenderUtils.Segoe9Underline;
            AddChildControl(_nameLabel);

            _timeLabel = new LightLabel(null, RenderUtils.Segoe9, RenderUtils.BlackColor, false);
            AddChildControl(_timeLabel);

            _statusIcon = new LightLabel(ProducteevFontCharacters.Unchecked, RenderUtils.ProducteevFont13,
                                         ProducteevUiUtils.ForeColor, false);
            AddChildControl(_statusIcon);

            _titleLabel = new LightLabel(null, RenderUtils.Segoe9, RenderUtils.BlackColor, false);
            _titleLabel.ShowTooltipOnTrimmedText = true;
            AddChildControl(_titleLabel);

            _priorityIcon = new LightLabel(ProducteevFontCharacters.Star, RenderUtils.ProducteevFont13,
                                           ProducteevUiUtils.ForeColor, false);
            AddChildControl(_priorityIcon);

            _projectLabel = new LightLabel(null, RenderUtils.Segoe9, Color.Gray, false);
            AddChildControl(_projectLabel);

            _labelsPanel = new LightLayoutPanel();
            // Chips are capped at 30 scaled pixels wide, and Layout derives the panel's first
            // width estimate from this cap.
            _labelsPanel.ItemMaxWidth = HiDpiUtils.ScaleValue(30);
            _labelsPanel.AutoSize = true;
            _labelsPanel.RightToLeft = true;
            _labelsPanel.Padding = new Padding(5, 0, 0, 0);
            AddChildControl(_labelsPanel);
        }

        #endregion
        #region General

        public void SetData(JsonObject taskItem, DiskImageCache imageCache)
        {
            // The fields are reset directly instead of through the properties. The property
            // setters call UpdatePriorityImageVisibility, which reads Priority from Tag, and Tag
            // still holds the previous task here, or nothing on first use.
            _isHovered = _isSelected = false;
            Tag = taskItem;

            JsonObject[] responsibles = taskItem.TryGetArray("responsibles", false);
            if (!responsibles.IsNullOrEmpty())
            {
                // Only the first assignee's name is shown; with several assignees the label gets
                // the name plus a count of the others.
                string firstName = responsibles[0].TryGetString("firstname", false);
                string lastName = responsibles[0].TryGetString("lastname", false);
                string fullname = firstName + " " + lastName;
                if (responsibles.Length == 1)
                    _nameLabel.SetText(fullname);
                else
                    if (responsibles.Length == 2)
                        _nameLabel.SetText(String.Format("{0} {{0}}", fullname),
                            String.Format(OStrings.O_ProducteevView_AssignedTwo, (responsibles.Length - 1).ToString(CultureInfo.InvariantCulture)));
                    else
                        _nameLabel.SetText(String.Format("{0} {{0}}", fullname),
                            String.Format(OStrings.O_ProducteevView_AssignedMany, (responsibles.Length - 1).ToString(CultureInfo.InvariantCulture)));
                
                var tooltip = new StringBuilder();
                // The tooltip lists assignees from index 1 through index 5, so at most five extra
                // names appear. With eight assignees, the last two are left out. A single assignee
                // yields an empty tooltip.
                for (int i = 1; i < Math.Min(responsibles.Length, 6); i++)
                {
                    tooltip.Append(responsibles[i].TryGetString("firstname", false));
                    tooltip.Append(" ");
                    tooltip.Append(responsibles[i].TryGetString("lastname", false));
                    tooltip.AppendLine();
                }
                _nameLabel.TooltipText = tooltip.ToString();
            }
            else
            {
                _nameLabel.SetText(String.Empty);
                _nameLabel.TooltipText = null;
            }

            // SetState calls SetTime again below, after the status has been rewritten.
            SetTime(taskItem, IsCompleted);
            _titleLabel.Text = String.Format("» {0}", taskItem.TryGetString("title", false));
            _projectLabel.Text = String.Format(OStrings.O_ProducteevView_TasksProject, taskItem["project"].TryGetString("title", false));

            SetLabels(taskItem);
            SetPermission(taskItem);
            // Both calls write the value they were given back into the JSON, which normalises the
            // fields. A status of 2 reads as not completed and is stored as 1, and a missing
            // priority is stored as 0.
            SetState(IsCompleted);
            SetPriority(Priority);

            // The flag is removed, so binding the same object again later does not replay the
            // highlight.
            if (taskItem.TryGetBoolean("hightlightOnce", false))
            {
                taskItem.Dictionary.Remove("hightlightOnce");
                Hightlight();
            }
            
            // This runs once Tag holds the new task, so the star reflects the new priority.
            UpdatePriorityImageVisibility();
        }

        #endregion
        #region Actions

        /// <summary>
        /// The time label is refreshed as well, because the red overdue styling applies only to
        /// tasks that are not completed.
        /// </summary>
        public void SetState(bool complete)
        {
            ((JsonObject) Tag)["status"] = JsonObject.Create(complete ? 0 : 1);
            _statusIcon.Text = (complete ? ProducteevFontCharacters.Checked : ProducteevFontCharacters.Unchecked).ToString(CultureInfo.InvariantCulture);
            _statusIcon.Color = complete ? ProducteevUiUtils.GreenColor : ProducteevUiUtils.ForeColor;
            _titleLabel.Font = complete ? RenderUtils.Segoe9Strikeout : RenderUtils.Segoe9;
            _titleLabel.Color = complete ? RenderUtils.LightBlackColor : RenderUtils.BlackColor;
            SetTime((JsonObject) Tag, complete);
        }

        /// <summary>
        /// This does not update star visibility; that only changes on the next hover, selection or
        /// SetData.
        /// </summary>
        public void SetPriority(int priority)
        {
            ((JsonObject) Tag)["priority"] = JsonObject.Create(priority);
            _priorityIcon.Color = ProducteevPriority.GetPriorityColor(priority);
        }

        public bool IsOnStatusIcon(Point location)
        {
            return _statusIcon.IsMouseInControl(location);
        }

        public bool IsOnPriorityIcon(Point location)
        {
            return _priorityIcon.IsMouseInControl(location);
        }

        #endregion
        #region Hightlight animation

        void Hightlight()
        {
            // Any running highlight is disposed first, so a repeated highlight starts over with a
            // fresh, fully opaque brush.
            _highlightAnimation.SafeDispose();
            _highlightBrush.SafeDispose();
            _highlightBrush = new SolidBrush(ProducteevUiUtils.HighlightColor);
            _highlightAnimation = new LightAnimation(800, 10, HighlightAnimationTick, HighlightAnimationEnd);
        }

        void HighlightAnimationTick(long elapsed, double completeRation)
        {
            // Alpha stays at 255 until the animation is 30 percent done, then falls linearly. At
            // 0.3 it is 255, at 0.65 it is 255-364*0.35≈127, and at 1.0 it is 255-254.8, which
            // truncates to 0.
            _highlightBrush.Color = Color.FromArgb(
                (int) (255 - 364 * (Math.Max(completeRation - 0.3, 0))),
                _highlightBrush.Color);
            InvalidateUi();
        }

        void HighlightAnimationEnd()
        {
            // Nulling the brush stops PaintBackground from filling, and the final invalidate
            // repaints the row without it.
            _highlightBrush.SafeDispose();
            _highlightBrush = null;
            _highlightAnimation.SafeDispose();
            _highlightAnimation = null;
            InvalidateUi();
        }

        #endregion
        #region Internals

        void SetLabels(JsonObject taskItem)
        {
            var labels = taskItem.TryGetArray("labels", false);
            // The panel is rebuilt from scratch on every call, so chips from a previously bound
            // task never remain.
            _labelsPanel.Clear();
            if (!labels.IsNullOrEmpty())
            {
                int imageHeight = 0;
                // With more than two labels, a plus image is added ahead of the chips. Its tooltip
                // lists labels at indices 2 through 6, so at most five hidden labels are named.
                if (labels.Length > 2)
                {
                    var imageControl = new LightImage(CachedResources.Plus, false);

                    var tooltip = new StringBuilder();
                    for (int i = 2; i < Math.Min(labels.Length, 7); i++)
                    {
                        tooltip.Append(labels[i].TryGetString("title", false));
                        tooltip.AppendLine();
                    }
                    imageControl.TooltipText = tooltip.ToString();


                    // The image height is kept so that the chips below can be padded to match it.
                    imageHeight = imageControl.Height;
                    _labelsPanel.Add(imageControl);
                }
                
                foreach (var labelItem in labels.Take(2))
                {
                    // Title and both colours are read with GetString and parsed as HTML colour
                    // strings, giving each chip the label's own foreground and background.
                    var lightLabel = new LightLabel(labelItem.GetString("title"), RenderUtils.Segoe8,
                        ColorTranslator.FromHtml(labelItem.GetString("foreground_color")), false)
                    {
                        BackColor = ColorTranslator.FromHtml(labelItem.GetString("background_color"))
                    };
                    lightLabel.Alignment = ContentAlignment.MiddleLeft;
                    lightLabel.Format = TextFormatFlags.Default;
                    lightLabel.TooltipText = lightLabel.Text;
                    lightLabel.RightPad = 2;
                    // Shorter chips get bottom padding up to the plus image's height, so the whole
                    // row has one height. Without the image, imageHeight stays 0 and no padding is
                    // added.
                    if (lightLabel.Height < imageHeight)
                        lightLabel.BottomPad = imageHeight - lightLabel.Height;
                    _labelsPanel.Add(lightLabel);
                }
            }
            // An empty or missing labels array hides the panel, and Layout then skips positioning
            // it.
            _labelsPanel.Visible = !labels.IsNullOrEmpty();
        }

        void SetPermission(JsonObject taskItem)
        {
            // A missing permissions field becomes 0 cast to the flags enum.
            var permissions = (ProducteevTaskPermissions) taskItem.TryGetInteger("permissions", 0);

            string permissionAllowed = ProducteevUiUtils.CheckPermissionAllowed(permissions,
                                                                          ProducteevTaskPermissions.ChangeWorkingStatus);
            // A null result means the change is allowed and the icon takes clicks. A non-null
            // string disables the icon and becomes its tooltip.
            _statusIcon.HandleMouse = permissionAllowed == null;
            _statusIcon.TooltipText = permissionAllowed;

            permissionAllowed = ProducteevUiUtils.CheckPermissionAllowed(permissions,
                                                                          ProducteevTaskPermissions.ChangePriority);
            _priorityIcon.HandleMouse = permissionAllowed == null;
            _priorityIcon.TooltipText = permissionAllowed;
        }

        void SetTime(JsonObject taskItem, bool completed)
        {
            // Whether the deadline is shown depends only on the key being present.
            if (taskItem.Dictionary.ContainsKey("deadline"))
            {
                var deadline = taskItem.TryGetDateTime("deadline", null);
                // When allday is absent, the deadline is treated as all-day.
                bool allDay = taskItem.TryGetBoolean("allday", true);
                _timeLabel.Text = deadline.ToString("ddd, MMM d");
                _timeLabel.TooltipText = deadline.ToString("F");
                _timeLabel.Visible = true;
                // An all-day deadline counts as overdue only once today's date is past it, so it
                // turns red the following day. A timed deadline is overdue as soon as the current
                // time passes it. Completed tasks never turn red.
                if (!completed && (allDay && DateTime.Now.Date > deadline || !allDay && DateTime.Now > deadline))
                {
                    _timeLabel.Color = ProducteevUiUtils.RedColor;
                    _timeLabel.Font = RenderUtils.Segoe9Bold;
                }
                else
                {
                    _timeLabel.Color = RenderUtils.BlackColor;
                    _timeLabel.Font = RenderUtils.Segoe9;
                }
            }
            else
                _timeLabel.Visible = false;
        }

        protected override void PaintBackground(Graphics g, Rectangle clipRectangle)
        {
            base.PaintBackground(g, clipRectangle);
            // The separator is drawn one pixel above the bottom, and the fills below stop at
            // Height-1 so they leave it visible.
            if (!_isLast)
                g.DrawLine(RenderUtils.BorderPen, LeftDeepScroll + HiDpiUtils.ScaleValue(5), BottomDeepScroll - 1, RightDeepScroll - HiDpiUtils.ScaleValue(6), BottomDeepScroll - 1);
            // Hover shows only when the row is not selected, and the highlight fill shows only
            // when it is neither hovered nor selected.
            if (IsHovered && !IsSelected)
                g.FillRectangle(Brushes.WhiteSmoke, LeftDeep, TopDeepScroll, Width, Height - 1);
            else
                if (IsSelected)
                    g.FillRectangle(OutlookUiUtils.SelectedBlueBrush, LeftDeep, TopDeepScroll, Width, Height - 1);
                else
                    if (_highlightBrush != null)
                        g.FillRectangle(_highlightBrush, LeftDeep, TopDeepScroll, Width, Height - 1);
        }

        void UpdatePriorityImageVisibility()
        {
            // The star is always visible on prioritised tasks and appears on the others only while
            // the row is hovered or selected.
            _priorityIcon.Visible = IsHovered || IsSelected || Priority > 0;
        }

        protected override void Layout()
        {
            _titleLabel.PerformLayout();
            _nameLabel.PerformLayout();
            // The time label is measured here without a width limit, then measured again once its
            // MaxWidth is known.
            _timeLabel.RightPad = 1;
                _timeLabel.PerformLayout();

            // The height fits three text lines (name, title, project) plus 20 scaled pixels of
            // spacing.
            Height = _titleLabel.Height*3 + HiDpiUtils.ScaleValue(20);
            int spacing = HiDpiUtils.ScaleValue(4);

            int offsetX = _statusIcon.Right + spacing;
            _timeLabel.MaxWidth = Width - offsetX;
            _timeLabel.PerformLayout();

            // This first estimate only measures the panel's width for the right-hand column. The
            // trailing minus one applies to the whole sum. With ScaleValue returning its input and
            // three controls, it gives 60+14+2+15-1=90.
            _labelsPanel.MaxWidth = _labelsPanel.ItemMaxWidth*2 + HiDpiUtils.ScaleValue(14) + HiDpiUtils.ScaleValue(2) 
                + HiDpiUtils.ScaleValue(5)*_labelsPanel.Controls.Count() - 1;
            _labelsPanel.PerformLayout();

            int paneRightW = Math.Max(_priorityIcon.Width, _timeLabel.Width);
            paneRightW = Math.Max(paneRightW, _labelsPanel.Width);
            paneRightW += spacing;
            // The text column gets whatever the widest right-column item leaves. If that is zero
            // or less, the title, name and project labels are hidden.
            int titleMaxW = Width - paneRightW - offsetX;

            // The status icon is centred vertically in the row, and the title is centred on the
            // icon. The name sits above the title and the project below it.
            _statusIcon.Location = new Point(HiDpiUtils.ScaleValue(4), (Height - _statusIcon.Height)/2);
            _titleLabel.Location = new Point(offsetX, _statusIcon.Top + (_statusIcon.Height - _titleLabel.Height)/2);
            _titleLabel.MaxWidth = titleMaxW;
            _titleLabel.Visible = titleMaxW > 0;
            _titleLabel.PerformLayout();
            _priorityIcon.Location = new Point(Width - _priorityIcon.Width - spacing, _statusIcon.Top - 1);
            _nameLabel.Location = new Point(offsetX, _titleLabel.Top - _nameLabel.Height - spacing);
            _nameLabel.MaxWidth = titleMaxW;
            _nameLabel.Visible = titleMaxW > 0;
            _nameLabel.PerformLayout();
            // The deadline shares the name's line at the right edge, with the star on the title's
            // line.
            if (_timeLabel.Visible)
                _timeLabel.Location = new Point(Width - _timeLabel.Width - spacing, _nameLabel.Top);

            _projectLabel.Location = new Point(offsetX, _titleLabel.Bottom + spacing);
            _projectLabel.MaxWidth = titleMaxW;
            _projectLabel.Visible = titleMaxW > 0;
            _projectLabel.PerformLayout();

            if (_labelsPanel.Visible)
            {
                // Once visible, the panel may use the full width right of the status icon but is
                // limited to a single line.
                _labelsPanel.MaxWidth = Width - offsetX;
                _labelsPanel.MaxHeight = _labelsPanel.LineHeight;
                _labelsPanel.PerformLayout();
                // The panel's line is centred on the project label, with half of any height
                // difference rounded up.
                _labelsPanel.Location = new Point(Width - _labelsPanel.Width - spacing, _projectLabel.Top + (int)Math.Ceiling((_projectLabel.Height - _labelsPanel.LineHeight)/2f));
            }
        }
        #endregion
    }
}
