/*
 * Builds a horizontal row of colored tag labels from JSON objects holding a title, a foreground
 * color and a background color. SetData throws away the current labels and creates new ones.
 * Layout places them left to right with a scaled 3-pixel gap, first shrinking the widest labels
 * when the row would exceed MaxWidth and giving each label its full text as a tooltip. The row's
 * height comes from the first label and its width from the last label's right edge.
 */
namespace EltaRel.UI.Producteev.View
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;
    using System.Drawing;
    using CommonUI;
    using CommonUI.LightUi;
    using SolvaTra.Common.Utilities;

    internal sealed class ProduvteevViewItemLabels : LightContainer
    {
        /// <summary>
        /// Labels owned by this row; they are disposed when SetData replaces them and when the row
        /// is disposed.
        /// </summary>
        private readonly List<LightLabel> _labelLabels = new List<LightLabel>();

        public ProduvteevViewItemLabels() : base(false, false)
        {

        }

        public void SetData(JsonObject[] labelJsons)
        {
            ClearLabels();
            foreach (JsonObject labelJson in labelJsons)
            {
                string labelText = labelJson.GetString("title");
                // Both colors are parsed with ColorTranslator.FromHtml, so the JSON has to hold
                // HTML color strings.
                LightLabel label = new LightLabel(labelText, RenderUtils.Segoe8, ColorTranslator.FromHtml(labelJson.GetString("foreground_color")), false);
                label.BackColor = ColorTranslator.FromHtml(labelJson.GetString("background_color"));
                label.Format = TextFormatFlags.Default;
                
                this.AddChildControl(label);
                _labelLabels.Add(label);
            }
        }

        private void ClearLabels()
        {
            foreach (LightLabel label in _labelLabels)
            {
                label.Dispose();
            }
            _labelLabels.Clear();
        }

        protected override void Layout()
        {
            int padding = HiDpiUtils.ScaleValue(3);
            AdjustLabelsWidth(padding);
            for (int i = 0; i < _labelLabels.Count; i++)
            {
                _labelLabels[i].Left = (i > 0) ? (_labelLabels[i-1].Right + padding) : 0;
            }
            // With no labels the row takes no space.
            this.Height = (_labelLabels.Count > 0) ? _labelLabels[0].Height : 0;
            this.Width = (_labelLabels.Count > 0) ? _labelLabels[_labelLabels.Count - 1].Right : 0;
        }

        /// <summary>
        /// Each pass finds the widest and second-widest distinct widths and trims every label wider
        /// than the second by the smaller of two amounts: the overflow split among them, or their
        /// gap to the second-widest. E.g. widths 100, 60, 40, padding 3, MaxWidth 180: total 206,
        /// overflow 26, diff min(26, 40)=26, so 100 becomes 74 and the total is 180.
        /// </summary>
        private void AdjustLabelsWidth(int padding)
        {
            foreach (LightLabel label in _labelLabels)
            {
                label.PerformLayout();
                // Tooltips are reset here, because a trimming pass sets them again on every label.
                label.TooltipText = null;
            }
            int totalLabelsWidth = GetLabelsWidth(padding);
            while (totalLabelsWidth > this.MaxWidth)
            {
                int maxLabelWidth = -1;
                int secondMaxLabelWidth = -1;
                for (int i = 0; i < _labelLabels.Count; i++)
                {
                    if (maxLabelWidth < 0 || _labelLabels[i].Width > maxLabelWidth)
                    {
                        secondMaxLabelWidth = maxLabelWidth;
                        maxLabelWidth = _labelLabels[i].Width;
                    }
                    else if (_labelLabels[i].Width > secondMaxLabelWidth && _labelLabels[i].Width < maxLabelWidth)
                    {
                        secondMaxLabelWidth = _labelLabels[i].Width;
                    }
                }
                // Without a second-widest width (all labels equally wide), every label shrinks by
                // the overflow divided evenly and the loop stops; e.g. three 80-wide labels with
                // MaxWidth 201 total 246, so each loses 15 and becomes 65.
                if (secondMaxLabelWidth > -1)
                {
                    int widthLarge = 0;
                    foreach (LightLabel label in _labelLabels)
                    {
                        widthLarge += (label.Width > secondMaxLabelWidth) ? 1 : 0;
                    }

                    // Rounding up keeps each pass shrinking by at least one pixel while there is
                    // overflow.
                    int diff = Math.Min((int)Math.Ceiling((double)(totalLabelsWidth - this.MaxWidth) / widthLarge), (int)Math.Ceiling((double)(maxLabelWidth - secondMaxLabelWidth) / widthLarge));
                    foreach (LightLabel label in _labelLabels)
                    {
                        label.Width -= (label.Width > secondMaxLabelWidth) ? diff : 0;
                        label.TooltipText = label.Text;
                    }
                    totalLabelsWidth = GetLabelsWidth(padding);
                }
                else
                {
                    int diff = (GetLabelsWidth(padding) - this.MaxWidth) / _labelLabels.Count;
                    foreach (LightLabel label in _labelLabels)
                    {
                        label.Width = label.Width - diff;
                        label.TooltipText = label.Text;
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Sums the widths plus one padding between each pair of neighbours; with no labels this
        /// gives -padding.
        /// </summary>
        private int GetLabelsWidth(int padding)
        {
            return _labelLabels.Sum((label) =>
            {
                return label.Width + padding;
            }) - padding;
        }

        protected override void Disposed()
        {
            ClearLabels();

            base.Disposed();
        }
    }
}
