/*
 * One row for a ProducteevSubtask, built from an icon glyph, the name and a "×" remove label. A
 * click on any of the three raises ActionClick with a code that tells them apart. Setting Item
 * swaps the subtask and refreshes text, colour, strikeout and enabled state. Layout sizes the row
 * to the name's font and lets the name wrap within the width left by the remove label.
 */
using System;
using System.Globalization;
using CommonUI;
using CommonUI.LightUi;
using SolvaTra.Common.Objects.Producteev;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Utilities;
using System.Drawing;
using System.Windows.Forms;
using EltaRel.Components.JView.JsonWrap;
using Action = System.Action;
using ComboBox = System.Windows.Forms.ComboBox;

namespace EltaRel.UI.JView.Producteev
{
    public sealed class ProdcuteevSubtaskControl : LightContainer
    {
        private readonly LightLabel _icon;
        private readonly LightLabel _name;
        private readonly LightLabel _removeLabel;
        private ProducteevSubtask _subtask;

        public ProdcuteevSubtaskControl(ProducteevSubtask subtask) : base(false, false)
        {
            _subtask = subtask;
            _icon = new LightLabel(subtask.Icon.ToString(CultureInfo.InvariantCulture), RenderUtils.ProducteevFont13, subtask.IconColor, true);
            AddChildControl(_icon);

            // A null or empty name is passed through unchanged, because Replace cannot be called
            // on null.
            var name = !subtask.Name.IsNullOrEmpty() ? subtask.Name.Replace(Environment.NewLine, " ") : subtask.Name;
            _name = new LightLabel(name, RenderUtils.Segoe8, UI.Producteev.ProducteevUiUtils.ForeColor, true);
            _name.Cursor = Cursors.IBeam;
            _name.Format |= TextFormatFlags.WordBreak;
            AddChildControl(_name);

            var remove = '×'.ToString(CultureInfo.InvariantCulture);
            _removeLabel = new LightLabel(remove, RenderUtils.Segoe13, Color.FromArgb(51, 51, 51), true);
            AddChildControl(_removeLabel);

            HoverBackColor = Color.WhiteSmoke;
            Cursor = Cursors.Default;
            UpdateUi();

            _icon.Click += OnClick;
            _name.Click += OnClick;
            _removeLabel.Click += OnClick;
        }

        /// <summary>
        /// The arguments are the clicked child, this row, and a code: 1 for the icon, 2 for the
        /// name, 3 for remove, and 0 otherwise.
        /// </summary>
        public event Action<LightComponent, ProdcuteevSubtaskControl, int> ActionClick;

        public ProducteevSubtask Item { get { return _subtask; } set { _subtask = value; UpdateUi(); }}

        protected override void Layout()
        {
            // The height starts at the name font height plus a scaled 10 and is rounded up to
            // even, for example 25 to 26, so the /2 centring of the icon and remove label is
            // exact.
            Height = _name.Font.Height + 10.ScaleValue();
            Height += Height % 2;

            _icon.Top = (Height - _icon.Height)/2;
            _icon.Left = 2;
            _icon.PerformLayout();

            _name.Top = 5.ScaleValue();
            _name.Left = 21.ScaleValue() + 2;
            _name.MaxWidth = Width - _name.Left - _removeLabel.Width - 3.ScaleValue();
            _name.PerformLayout();

            _name.Width = _name.MaxWidth;

            _removeLabel.Top = (Height - _removeLabel.Height)/2;
            // Right-aligns the remove label but never places it left of the icon's right edge when
            // the row is narrow.
            _removeLabel.Left = Math.Max(_icon.Right, Width - _removeLabel.Width);
            
            // Grows the row if the wrapped name runs lower than the starting height, keeping a
            // scaled gap of 4 below it.
            Height = Math.Max(Height, _name.Bottom + 4.ScaleValue());
        }

        private void OnClick(LightComponent control, LightMouseEventArgs args)
        {
            if (ActionClick != null)
            {
                int action = 0;
                if (control == _icon)
                    action = 1;
                else if (control == _name)
                    action = 2;
                else if (control == _removeLabel)
                    action = 3;

                ActionClick(control, this, action);
            }
        }

        private void UpdateUi()
        {
            _icon.Text = _subtask.Icon.ToString(CultureInfo.InvariantCulture);
            _icon.Color = _subtask.IconColor;
            _name.Text = _subtask.Name;
            _name.Font = _subtask.Done ? RenderUtils.Segoe8Strikeout : RenderUtils.Segoe8;
            // The row is enabled only when the subtask has an Id.
            Enabled = !_subtask.Id.IsNullOrEmpty();
        }
    }
}
