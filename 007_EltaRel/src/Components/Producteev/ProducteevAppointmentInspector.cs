/*
 * Draws a one-line footer strip. It has an icon on the left, a clickable task label after it, and
 * either a spinning loading image or a retry link pinned to the right edge. Callers fill it
 * through ShowItem, which picks the right-side indicator, sets the label from a format and its
 * arguments, and asks for a new layout. Clicks on the label and on retry go to the handler, which
 * opens the task or reloads it. When the Office theme changes, the control reads the theme colors
 * again and redraws the stored label text with them.
 */
using System;
using CommonUI;
using CommonUI.LightUi;
using CommonUI.Properties;
using SolvaTra.Common;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Strings;
using Office.Common;

namespace EltaRel.Components.Producteev
{
    internal sealed class ProducteevAppointmentInspector : LightContainer
    {
        private readonly LightImage _producteevIcon;
        private readonly LightLabelLinkLabel _taskLabel;
        private readonly LightImageAnimated _loadingCircleImage;
        private readonly LightLabel _retryLabel;
        /// <summary>
        /// Receives the label and retry clicks; the same handler instance is shared with the
        /// hosting region.
        /// </summary>
        private readonly ProducteevAppointmentInspectorHandler _handler;

        public ProducteevAppointmentInspector(System.Windows.Forms.Control parent,
                                                   ProducteevAppointmentInspectorHandler handler)
            : base(parent, false, false)
        {
            _handler = handler;

            // Taken from the theme at construction; OnThemeChanged refreshes it later.
            BackColor = ThemeHelper.GetBackgroundColor();

            _producteevIcon = new LightImage(CachedResources.Producteev, false);
            AddChildControl(_producteevIcon);

            // Plain text uses the theme font color and link parts use link blue; HoverFont
            // underlines on hover.
            _taskLabel = new LightLabelLinkLabel(RenderUtils.Segoe8, ThemeHelper.GetFontColor(),RenderUtils.Segoe8, RenderUtils.LinkBlueColor);
            _taskLabel.HoverFont = RenderUtils.Segoe8Underline;
            _taskLabel.ShowTooltipOnTrimmedText = true;
            _taskLabel.Click += OnTaskLabelClick;
            AddChildControl(_taskLabel);

            _loadingCircleImage = new LightImageAnimated(CachedResources.LoadingCircle, false);
            AddChildControl(_loadingCircleImage);

            _retryLabel = new LightLabel(GStrings.G_Retry, RenderUtils.Segoe8, RenderUtils.LinkBlueColor, true);
            _retryLabel.HoverFont = RenderUtils.Segoe8Underline;
            _retryLabel.Click += OnRetryClick;
            AddChildControl(_retryLabel);

            // The subscription lasts for the control's lifetime, and Disposed removes it so the
            // shared context stops calling into a disposed control.
            SolvaTraContext.Context.GetEventHolder<OfficeThemeChangedEventArgs>().Event += OnThemeChanged;
        }

        protected override void Disposed()
        {
            SolvaTraContext.Context.GetEventHolder<OfficeThemeChangedEventArgs>().Event -= OnThemeChanged;
            base.Disposed();
        }

        public void ShowItem(bool showLoadingCircle, bool showRetry, string format, params string[] args)
        {
            _loadingCircleImage.Visible = showLoadingCircle;
            // Retry and the loading circle share the same right-edge slot, so retry is hidden
            // while loading; for example (true, true) shows only the circle.
            _retryLabel.Visible = (showRetry && !showLoadingCircle);
            _taskLabel.SetText(format, args);
            // Kept so OnThemeChanged can rebuild the same text after the colors change.
            _taskLabel.Tag = Tuple.Create(format, args);

            _taskLabel.PerformLayout();
            // Makes Layout run again, because the visible indicator decides how wide the label may
            // be.
            InvalidateLayout(true, true);
        }

        protected override void Layout()
        {
            _producteevIcon.Top = (Height - _producteevIcon.Height) / 2;
            _producteevIcon.Left = 0;

            _loadingCircleImage.Top = (Height - _loadingCircleImage.Height) / 2;
            _loadingCircleImage.Left = (Width - _loadingCircleImage.Width);

            _retryLabel.Top = (Height - _retryLabel.Height) / 2;
            _retryLabel.Left = (Width - _retryLabel.Width);

            // The label may extend up to the left edge of the visible indicator, checking retry
            // first. When neither is visible it may use the full width; for example, Width 300
            // with a 40-wide retry gives 260.
            var reservedWidth = _retryLabel.Visible ? _retryLabel.Left :
                                _loadingCircleImage.Visible ? _loadingCircleImage.Left : Width;

            _taskLabel.Top = (Height - _taskLabel.Height) / 2;
            _taskLabel.Left = _producteevIcon.Right + HiDpiUtils.ScaleValue(2);
            // Continuing the example, with the icon's right edge at 16 and 2 added (unscaled at
            // 100%), Left is 18 and MaxWidth is 260 - 18 - 3 = 239.
            _taskLabel.MaxWidth = reservedWidth - _taskLabel.Left - 3;

            _taskLabel.PerformLayout();
        }

        private void OnThemeChanged(object sender, OfficeThemeChangedEventArgs args)
        {
            BackColor = ThemeHelper.GetBackgroundColor();
            _taskLabel.LabelColor = ThemeHelper.GetFontColor();

            // Tag is null until ShowItem has run once, and then there is no text to rebuild.
            var tag = _taskLabel.Tag as Tuple<string, string[]>;
            if (tag != null)
            {
                // The text is set again so it is rebuilt after LabelColor has changed.
                _taskLabel.SetText(tag.Item1, tag.Item2);
                _taskLabel.PerformLayout();
            }
        }

        private void OnTaskLabelClick(LightLabelLinkLabel control, int idx, LightMouseEventArgs args)
        {
            _handler.OpenTaskInNewWindow();
        }

        private void OnRetryClick(LightComponent control, LightMouseEventArgs args)
        {
            _handler.ReloadData();
        }
    }
}
