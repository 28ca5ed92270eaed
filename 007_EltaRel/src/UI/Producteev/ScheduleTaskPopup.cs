/*
 * Shows a popup in which the user picks a task's date, an optional time of day and a reminder,
 * then returns the choice through callbacks. The constructor builds the controls and calls
 * LayoutControls, which places them in rows and sizes the form. OnLoad loads the given schedule
 * into the controls before it attaches any event handler, so filling the controls raises none of
 * them. The quick date links and the date picker stay in step through UpdateDateLinks. Save builds
 * a fresh TaskSchedule from the controls, Remove calls the remove callback, and every button
 * closes the popup.
 */
#region Namespaces

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using CommonUI;
using CommonUI.LightUi;
using CommonUI.Misc;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects.Producteev;
using SolvaTra.Common.Strings;
using SolvaTra.Outlook.Common.Strings;
using SolvaTra.Providers.Producteev;
using EltaRel.UI.Producteev;

#endregion

namespace EltaRel.UI.Producteev
{
    [System.ComponentModel.DesignerCategory("")]
    public sealed class ScheduleTaskPopup : PopupForm, SolvaTra.Common.Interfaces.IHostedControl
    {
        #region Fields

        /// <summary>
        /// Logger returned by the Log override.
        /// </summary>
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Kept only so RealOwnerHandle can return it.
        /// </summary>
        private readonly IntPtr _realOwnerParent;
        /// <summary>
        /// Schedule being edited; when null the controls keep their defaults and no Remove link is
        /// created.
        /// </summary>
        private readonly TaskSchedule _value;
        /// <summary>
        /// Both callbacks are cleared in CloseDispose, and OnButtonClick checks each for null
        /// before calling it.
        /// </summary>
        private Action _onRemove;
        private Action<TaskSchedule> _onSave;
        /// <summary>
        /// -1 means not measured yet; LayoutControls sets it once to the width of the widest
        /// left-hand caption, which fixes where the input column starts.
        /// </summary>
        private int _maxLblWidth = -1;

        #region UI

        private readonly LightLabel _whenIcon;
        private readonly LightLabel _whenLabel;
        private readonly DateTimePicker _datePicker;
        private readonly LightLabel _todayLink;
        private readonly LightLabel _tomorrowLink;
        private readonly LightLabel _nextWeekLink;
        private readonly LightLabel _nextMonthLink;
        private readonly CheckBox _allDayCheckBox;
        private readonly DateTimePicker _timePicker;
        private readonly LightLabel _reminderIcon;
        private readonly LightLabel _reminderLabel;
        private readonly ComboBox _reminderComboBox;
        private readonly LightLabel _saveLink;
        private readonly LightLabel _cancelLink;
        private readonly LightLabel _removeLink;
        /// <summary>
        /// True from the moment the date picker or reminder combo opens its drop-down until it
        /// closes; read by IsClickAllowed.
        /// </summary>
        private bool _dropDownVisible = false;

        #endregion

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of the ScheduleTaskPopup
        /// </summary>
        /// <param name="realOwnerParent"></param>
        /// <param name="onRemove"></param>
        /// <param name="onSave"></param>
        public ScheduleTaskPopup(IntPtr realOwnerParent, TaskSchedule value, Action onRemove, Action<TaskSchedule> onSave)
        {
            this.DoubleBuffered = true;
            _realOwnerParent = realOwnerParent;
            _value = value;
            _onRemove = onRemove;
            _onSave = onSave;
            // Layout is suspended while the child controls are added and resumed near the end of
            // the constructor.
            this.SuspendLayout();
            this.AutoSize = false;
            this.BackColor = Color.White;
            this.Padding = new Padding(1, 1, 1, 1);
            this.Width = HiDpiUtils.ScaleValue(240);
            // Provisional size only; LayoutControls at the end of the constructor sets both Width
            // and Height from the placed controls.
            this.Height = this.Font.Height * 2;
            this.Font = RenderUtils.Segoe8;

            _datePicker = new DateTimePicker();
            _datePicker.CustomFormat = "ddd, MMM d, yyyy";
            _datePicker.Format = DateTimePickerFormat.Custom;
            // Default for a new schedule; SetSchedule overwrites it in OnLoad when a schedule was
            // given.
            _datePicker.Value = DateTime.Now;
            this.Controls.Add(_datePicker);

            _timePicker = new DateTimePicker();
            _timePicker.CustomFormat = "hh:mmtt";
            _timePicker.Format = DateTimePickerFormat.Custom;
            _timePicker.Value = DateTime.Now;
            // Hidden because All day starts checked; OnAllDayChanged and SetSchedule make it
            // visible when a time is needed.
            _timePicker.Visible = false;
            _timePicker.ShowUpDown = true;
            this.Controls.Add(_timePicker);

            _allDayCheckBox = new CheckBox();
            _allDayCheckBox.AutoSize = true;
            _allDayCheckBox.Checked = true;
            _allDayCheckBox.Text = OStrings.O_Producteev_ScheduleTaskPopup_AllDay;
            _allDayCheckBox.Font = RenderUtils.Segoe8Bold;
            _allDayCheckBox.ForeColor = ProducteevUiUtils.ForeColor;
            this.Controls.Add(_allDayCheckBox);

            // The LightLabel captions and links are created with this form as host and are not
            // added to Controls.
            _whenIcon = new LightLabel(this, ProducteevFontCharacters.Clock.ToString(CultureInfo.InvariantCulture),
                RenderUtils.ProducteevFont8, ProducteevUiUtils.ForeColor, false);
            _whenIcon.AntiAliasing = true;
            _whenLabel = new LightLabel(this, OStrings.O_Producteev_ScheduleTaskPopup_When, RenderUtils.Segoe8Bold, ProducteevUiUtils.ForeColor, false);
            _todayLink = new LightLabel(this, OStrings.O_Producteev_ScheduleTaskPopup_When_Today, RenderUtils.Segoe8, RenderUtils.LinkBlueColor, true);
            _tomorrowLink = new LightLabel(this, OStrings.O_Producteev_ScheduleTaskPopup_When_Tomorrow, RenderUtils.Segoe8, RenderUtils.LinkBlueColor, true);
            _nextWeekLink = new LightLabel(this, OStrings.O_Producteev_ScheduleTaskPopup_When_NextWeek, RenderUtils.Segoe8, RenderUtils.LinkBlueColor, true);
            _nextMonthLink = new LightLabel(this, OStrings.O_Producteev_ScheduleTaskPopup_When_NextMonth, RenderUtils.Segoe8, RenderUtils.LinkBlueColor, true);

            _reminderIcon = new LightLabel(this, ProducteevFontCharacters.Bell.ToString(CultureInfo.InvariantCulture), RenderUtils.ProducteevFont8, ProducteevUiUtils.ForeColor, false);
            _reminderLabel = new LightLabel(this, OStrings.O_Producteev_ScheduleTaskPopup_Reminder, RenderUtils.Segoe8Bold, ProducteevUiUtils.ForeColor, false);
            _reminderComboBox = new ComboBox();
            _reminderComboBox.FlatStyle = FlatStyle.Flat;
            _reminderComboBox.DropDownStyle = ComboBoxStyle.DropDownList;
            // The combo is bound to a list of KeyValuePair items, so the Key text is displayed and
            // SelectedValue yields the TaskReminder in Value.
            _reminderComboBox.DisplayMember = "Key";
            _reminderComboBox.ValueMember = "Value";
            _reminderComboBox.AutoCompleteMode = AutoCompleteMode.None;
            _reminderComboBox.DataSource = GenerateReminderOptions();
            this.Controls.Add(_reminderComboBox);

            _saveLink = new LightLabel(this, GStrings.G_Save, RenderUtils.Segoe9, Color.White, true);
            // Cancel copies this padding so both buttons get the same inner spacing; PerformLayout
            // runs after each padding change so the sizes are current before LayoutControls
            // measures them.
            _saveLink.Padding = HiDpiUtils.ScaleValue(new Padding(11, 4, 11, 4));
            _saveLink.BackColor = ProducteevUiUtils.GreenColor;
            _saveLink.HoverBackColor = ProducteevUiUtils.DarkGreenColor;
            _saveLink.PerformLayout();

            // Any '&' in the shared Cancel string is removed before it is shown as label text.
            _cancelLink = new LightLabel(this, GStrings.G_Cancel.Replace("&", string.Empty), RenderUtils.Segoe9, Color.Black, true);
            _cancelLink.Padding = _saveLink.Padding;
            _cancelLink.BackColor = ProducteevUiUtils.LightGrayColor;
            _cancelLink.HoverBackColor = ProducteevUiUtils.GrayColor;
            _cancelLink.PerformLayout();

            // Remove is offered only when an existing schedule was passed in.
            if (_value != null)
            {
                _removeLink = new LightLabel(this, GStrings.G_Remove, RenderUtils.Segoe9, ProducteevUiUtils.RedColor, true);
                _removeLink.HoverFont = RenderUtils.Segoe9Underline;
            }

            // Escape is the only key in the close-key list.
            _closeKeys = new List<Keys> { Keys.Escape };
            this.ResumeLayout(false);
            this.PerformLayout();

            // Runs after the controls exist and layout has resumed, so their measured sizes can be
            // used.
            LayoutControls();
        }

        #endregion

        #region Overrides of PopupForm

        /// <summary>
        /// Drops the callbacks so that clicks reaching OnButtonClick after closing call neither of
        /// them.
        /// </summary>
        protected override void CloseDispose()
        {
            _onRemove = null;
            _onSave = null;
        }

        /// <summary>
        /// Gets the handle of the real owner window.
        /// </summary>
        public IntPtr RealOwnerHandle
        {
            get { return _realOwnerParent; }
        }

        protected override ILog Log
        {
            get { return _log; }
        }

        /// <summary>
        /// Adds a drop shadow to the popup window.
        /// </summary>
        protected override CreateParams CreateParams
        {
            get
            {
                CreateParams createParams = base.CreateParams;
                // OR-ing keeps every class style set by the base form and adds the one extra flag.
                createParams.ClassStyle = createParams.ClassStyle | 0x20000;
                return createParams;
            }
        }

        #endregion

        #region Protected

        /// <summary>
        /// Raises the Load event.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);

            // Preselects no reminder so a new schedule does not default to the first list entry;
            // SetSchedule replaces it when a schedule was given.
            _reminderComboBox.SelectedValue = TaskReminder.None;
            SetSchedule(_value);
            // Called explicitly because OnDateChanged is not attached yet when SetSchedule sets
            // the date.
            UpdateDateLinks();

            // Handlers are attached only after the initial values are in place.
            _datePicker.ValueChanged += OnDateChanged;
            _allDayCheckBox.CheckedChanged += OnAllDayChanged;
            _todayLink.Click += OnDateLinkClick;
            _tomorrowLink.Click += OnDateLinkClick;
            _nextWeekLink.Click += OnDateLinkClick;
            _nextMonthLink.Click += OnDateLinkClick;
            // Both the reminder combo and the date picker report their drop-downs through the same
            // pair of handlers.
            _reminderComboBox.DropDown += OnDropDownShown;
            _reminderComboBox.DropDownClosed += OnDropDownClosed;
            _datePicker.DropDown += OnDropDownShown;
            _datePicker.CloseUp += OnDropDownClosed;
            _saveLink.Click += OnButtonClick;
            _cancelLink.Click += OnButtonClick;

            if (_removeLink != null)
            {
                _removeLink.Click += OnButtonClick;
            }
        }

        /// <summary>
        /// Lays out this instance controls.
        /// </summary>
        private void LayoutControls()
        {
            // Caption widths do not change, so they are measured only on the first call.
            if (_maxLblWidth == -1)
            {
                // The widest of the When caption (icon, label and a 2-pixel gap), the All day
                // checkbox and the Reminder caption; for example 12 + 30 + 2 = 44 against a
                // 60-pixel checkbox gives 60.
                _maxLblWidth = Math.Max(_whenIcon.Width + _whenLabel.Width + HiDpiUtils.ScaleValue(2), _allDayCheckBox.Width);
                _maxLblWidth = Math.Max(_reminderIcon.Width + _reminderLabel.Width + HiDpiUtils.ScaleValue(2), _maxLblWidth);
            }

            // Form width is at least a scaled 245 pixels, or wider if the four links plus three
            // 5-pixel gaps and a 6-pixel margin need more; at 100% scale, links of 40, 50, 60 and
            // 65 give 236, so 245 is used.
            int maxX = Math.Max(HiDpiUtils.ScaleValue(245), _todayLink.Width + _tomorrowLink.Width + _nextWeekLink.Width + _nextMonthLink.Width + HiDpiUtils.ScaleValue(5) * 3 + HiDpiUtils.ScaleValue(6));

            // The icon and label are centred vertically on the date picker row, the icon one pixel
            // lower.
            _whenIcon.Top = HiDpiUtils.ScaleValue(7) + (_datePicker.Height - _whenIcon.Height) / 2 + 1;
            _whenIcon.Left = HiDpiUtils.ScaleValue(6);
            _whenLabel.Top = HiDpiUtils.ScaleValue(7) + (_datePicker.Height - _whenLabel.Height) / 2;
            _whenLabel.Left = _whenIcon.Right + HiDpiUtils.ScaleValue(2);

            // Date, time and reminder inputs share this left edge, 8 pixels past the widest
            // caption; the column ends 6 pixels from the right edge, so maxX 245 with dateLeft 80
            // gives a width of 159.
            int dateLeft = _whenLabel.Left + _maxLblWidth + HiDpiUtils.ScaleValue(8);
            int dateWidth = maxX - dateLeft - HiDpiUtils.ScaleValue(6);

            _datePicker.Top = HiDpiUtils.ScaleValue(7);
            _datePicker.Left = dateLeft;
            _datePicker.Width = dateWidth;
            // All four quick links share one row, 12 pixels below the When caption.
            _nextWeekLink.Top = _nextMonthLink.Top = _tomorrowLink.Top = _todayLink.Top = _whenLabel.Bottom + HiDpiUtils.ScaleValue(12);
            _todayLink.Left = _whenIcon.Left;
            _tomorrowLink.Left = _todayLink.Right + HiDpiUtils.ScaleValue(5);
            _nextWeekLink.Left = _tomorrowLink.Right + HiDpiUtils.ScaleValue(5);
            _nextMonthLink.Left = _nextWeekLink.Right + HiDpiUtils.ScaleValue(5);

            // The checkbox is centred on the time picker's row.
            _allDayCheckBox.Top = _todayLink.Bottom + HiDpiUtils.ScaleValue(12) + (_timePicker.Height - _allDayCheckBox.Height) / 2;
            _allDayCheckBox.Left = _whenIcon.Left;
            _timePicker.Top = _todayLink.Bottom + HiDpiUtils.ScaleValue(12);
            // The time picker fills the right three quarters of the date column; with width 159 it
            // starts 39 pixels in and is 119 wide.
            _timePicker.Left = dateLeft + (dateWidth / 4);
            _timePicker.Width = dateWidth * 3 / 4;

            // The reminder row follows the checkbox, so its position does not depend on whether
            // the time picker is visible.
            _reminderComboBox.Top = _allDayCheckBox.Bottom + HiDpiUtils.ScaleValue(12);
            _reminderComboBox.Left = dateLeft;
            _reminderComboBox.Width = dateWidth;
            _reminderIcon.Top = _reminderComboBox.Top + (_reminderComboBox.Height - _reminderIcon.Height) / 2 + 1;
            _reminderIcon.Left = _whenIcon.Left;
            _reminderLabel.Top = _reminderComboBox.Top + (_reminderComboBox.Height - _reminderLabel.Height) / 2;
            _reminderLabel.Left = _whenLabel.Left;

            _saveLink.Top = _reminderComboBox.Bottom + HiDpiUtils.ScaleValue(20);
            // Save is right-aligned 6 pixels from the edge and Cancel sits 8 pixels to its left.
            _saveLink.Left = maxX - _saveLink.Width - HiDpiUtils.ScaleValue(6);
            _cancelLink.Top = _saveLink.Top;
            _cancelLink.Left = _saveLink.Left - _cancelLink.Width - HiDpiUtils.ScaleValue(8);

            if (_removeLink != null)
            {
                // Remove gets no padding here, so it is lowered by Save's TopPad to line up with
                // Save.
                _removeLink.Top = _saveLink.Top + _saveLink.TopPad;
                _removeLink.Left = _whenIcon.Left + HiDpiUtils.ScaleValue(2);
            }

            // The final form size comes from the layout: maxX wide and 10 pixels below Save's
            // BottomDeep.
            Width = maxX;
            Height = _saveLink.BottomDeep + HiDpiUtils.ScaleValue(10);
        }

        /// <summary>
        /// Raises the PaintBackground event.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);

            // Fills the button area from 8 pixels below the reminder combo to the bottom, the same
            // offset as the lower separator in OnPaint.
            SolidBrush extraBrush = RenderUtils.GetBrush(Color.FromArgb(245, 245, 245));
            int offset = _reminderComboBox.Bottom + HiDpiUtils.ScaleValue(8);
            e.Graphics.FillRectangle(extraBrush, 0, offset, Width, Height - offset);
        }

        /// <summary>
        /// Raises the Paint event.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);

            Pen penD = Pens.DarkGray;
            Pen penL = RenderUtils.GetPen(ProducteevUiUtils.LightGrayColor);
            // Separator lines are drawn 8 pixels above and 8 pixels below the reminder row.
            int offset = _reminderComboBox.Top - HiDpiUtils.ScaleValue(8);
            e.Graphics.DrawLine(penL, 2, offset, Width - 2, offset);

            offset = _reminderComboBox.Bottom + HiDpiUtils.ScaleValue(8);
            e.Graphics.DrawLine(penL, 2, offset, Width - 2, offset);

            // Draws a one-pixel frame around the flat reminder combo.
            e.Graphics.DrawRectangle(penD, _reminderComboBox.Left - 1, _reminderComboBox.Top - 1, _reminderComboBox.Width + 1, _reminderComboBox.Height + 1);

            e.Graphics.DrawRectangle(RenderUtils.GetPen(ProducteevUiUtils.DarkDarkGreenColor), _saveLink.LeftDeep - 1, _saveLink.TopDeep - 1, _saveLink.Width + 1, _saveLink.Height + 1);
            e.Graphics.DrawRectangle(RenderUtils.GetPen(ProducteevUiUtils.GrayColor), _cancelLink.LeftDeep - 1, _cancelLink.TopDeep - 1, _cancelLink.Width + 1, _cancelLink.Height + 1);
            // Outer border uses Width - 1 and Height - 1 so it stays inside the client area.
            e.Graphics.DrawRectangle(penD, 0, 0, Width - 1, Height - 1);
        }

        /// <summary>
        /// Whether the click is allowed
        /// </summary>
        protected override bool IsClickAllowed()
        {
            // While a drop-down is open, clicks are always allowed, whatever the base class
            // decides.
            return _dropDownVisible || base.IsClickAllowed();
        }

        #endregion

        #region Event handlers

        private void OnDropDownClosed(object sender, EventArgs e)
        {
            _dropDownVisible = false;
        }

        private void OnDropDownShown(object sender, EventArgs e)
        {
            _dropDownVisible = true;
        }

        private void OnDateChanged(object sender, EventArgs e)
        {
            UpdateDateLinks();
        }

        private void OnDateLinkClick(LightComponent control, LightMouseEventArgs args)
        {
            // Starts from today's date with the time removed; the Today link keeps this value
            // unchanged.
            DateTime date = DateTime.Now.Date;

            if (control == _tomorrowLink)
            {
                date = date.AddDays(1);
            }
            else if (control == _nextWeekLink)
            {
                date = date.AddDays(7);
            }
            else if (control == _nextMonthLink)
            {
                // AddMonths clamps to the end of a shorter month, so from January 31 it gives the
                // last day of February.
                date = date.AddMonths(1);
            }

            _datePicker.Value = date;
            // Setting Value raises OnDateChanged only when the date differs; this call keeps the
            // links right when the same date is picked again.
            UpdateDateLinks();
        }

        private void OnAllDayChanged(object sender, EventArgs e)
        {
            _timePicker.Visible = !_allDayCheckBox.Checked;
        }

        private void OnButtonClick(LightComponent control, LightMouseEventArgs args)
        {
            // Cancel matches neither branch, so it only closes the popup.
            if (control == _saveLink)
            {
                if (_onSave != null)
                {
                    TaskSchedule value = GetSchedule();
                    _onSave(value);
                }
            }
            else if (control == _removeLink)
            {
                if (_onRemove != null)
                {
                    _onRemove();
                }
            }

            // Every button closes the popup, after any callback has run.
            ClosePopup();
        }

        #endregion

        #region Private

        /// <summary>
        /// Compares the picker's date with today, tomorrow, a week ahead and a month ahead,
        /// recomputed from DateTime.Now on each call, and shows the matching link in bold.
        /// </summary>
        private void UpdateDateLinks()
        {
            DateTime value = _datePicker.Value;
            _todayLink.Font = DateTime.Now.Date == value.Date ? RenderUtils.Segoe8Bold : RenderUtils.Segoe8;
            _todayLink.HoverFont = DateTime.Now.Date == value.Date ? RenderUtils.Segoe8BoldUnderline : RenderUtils.Segoe8Underline;
            // Relayout after the font change so the link's size follows the new font; the final
            // Invalidate repaints the form.
            _todayLink.PerformLayout();

            _tomorrowLink.Font = DateTime.Now.Date.AddDays(1) == value.Date ? RenderUtils.Segoe8Bold : RenderUtils.Segoe8;
            _tomorrowLink.HoverFont = DateTime.Now.Date.AddDays(1) == value.Date ? RenderUtils.Segoe8BoldUnderline : RenderUtils.Segoe8Underline;
            _tomorrowLink.PerformLayout();

            _nextWeekLink.Font = DateTime.Now.Date.AddDays(7) == value.Date ? RenderUtils.Segoe8Bold : RenderUtils.Segoe8;
            _nextWeekLink.HoverFont = DateTime.Now.Date.AddDays(7) == value.Date ? RenderUtils.Segoe8BoldUnderline : RenderUtils.Segoe8Underline;
            _nextWeekLink.PerformLayout();

            _nextMonthLink.Font = DateTime.Now.Date.AddMonths(1) == value.Date ? RenderUtils.Segoe8Bold : RenderUtils.Segoe8;
            _nextMonthLink.HoverFont = DateTime.Now.Date.AddMonths(1) == value.Date ? RenderUtils.Segoe8BoldUnderline : RenderUtils.Segoe8Underline;
            _nextMonthLink.PerformLayout();

            Invalidate();
        }

        /// <summary>
        /// A null schedule leaves the controls as they are.
        /// </summary>
        private void SetSchedule(TaskSchedule value)
        {
            if (value != null)
            {
                _datePicker.Value = value.When;
                _allDayCheckBox.Checked = value.AllDay;
                _reminderComboBox.SelectedValue = value.Reminder;

                // The time picker is shown directly here because CheckedChanged is not yet
                // attached when OnLoad calls this.
                if (!value.AllDay)
                {
                    _timePicker.Visible = true;
                    // The stored time is converted to text and parsed back into a DateTime, which
                    // the time picker accepts as its value.
                    _timePicker.Value = Convert.ToDateTime(value.Time.ToString());
                }
            }
        }

        /// <summary>
        /// Builds a new TaskSchedule rather than changing the one passed in; when All day is
        /// checked, Time is left unset.
        /// </summary>
        private TaskSchedule GetSchedule()
        {
            TaskSchedule value = new TaskSchedule();

            if (!_allDayCheckBox.Checked)
            {
                value.Time = _timePicker.Value.TimeOfDay;
            }

            // SelectedValue is the Value of the chosen KeyValuePair, that is a TaskReminder.
            value.Reminder = (TaskReminder)_reminderComboBox.SelectedValue;
            // Only the date part is kept here, since the time of day is carried separately in
            // Time.
            value.When = _datePicker.Value.Date;

            return value;
        }

        /// <summary>
        /// The order of this list is the order shown in the combo, with no reminder last.
        /// </summary>
        private static List<KeyValuePair<string, TaskReminder>> GenerateReminderOptions()
        {
            return new List<KeyValuePair<string, TaskReminder>>(9)
            {
                new KeyValuePair<string, TaskReminder>(OStrings.O_Producteev_ScheduleTaskPopup_Reminder_OnDateOfEvent, TaskReminder.OnDueDate),
                new KeyValuePair<string, TaskReminder>(OStrings.O_Producteev_ScheduleTaskPopup_Reminder_5MinutesBefore, TaskReminder.FiveMinutesBefore),
                new KeyValuePair<string, TaskReminder>(OStrings.O_Producteev_ScheduleTaskPopup_Reminder_15MinutesBefore, TaskReminder.FifteenMinutesBefore),
                new KeyValuePair<string, TaskReminder>(OStrings.O_Producteev_ScheduleTaskPopup_Reminder_30MinutesBefore, TaskReminder.ThirtyMinutesBefore),
                new KeyValuePair<string, TaskReminder>(OStrings.O_Producteev_ScheduleTaskPopup_Reminder_1HourBefore, TaskReminder.OneHourBefore),
                new KeyValuePair<string, TaskReminder>(OStrings.O_Producteev_ScheduleTaskPopup_Reminder_2HoursBefore, TaskReminder.TwoHoursBefore),
                new KeyValuePair<string, TaskReminder>(OStrings.O_Producteev_ScheduleTaskPopup_Reminder_1DayBefore, TaskReminder.OneDayBefore),
                new KeyValuePair<string, TaskReminder>(OStrings.O_Producteev_ScheduleTaskPopup_Reminder_2DaysBefore, TaskReminder.TwoDaysBefore),
                new KeyValuePair<string, TaskReminder>(OStrings.O_Producteev_ScheduleTaskPopup_Reminder_NoReminder, TaskReminder.None)
            };
        }

        #endregion
    }
}
