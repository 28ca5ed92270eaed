/*
 * Chooses colors and a border pen for the add-in's own painting from the host's color theme, which
 * is read from SolvaTraContext.Context on every call. With no context, Default applies, and each
 * switch falls to its default case. From the 2013 host on, the background is white whatever the
 * theme. Border pens are created once per theme and cached for the life of the process.
 */
using System.Collections.Generic;
using System.Drawing;
using SolvaTra.Common.Context;
using SolvaTra.Common.Enums;

namespace Office.Common
{
    /// <summary>
    /// Colors that match the host's current color theme.
    /// </summary>
    public static class ThemeHelper
    {
        /// <summary>
        /// Shared pens, one per theme; they are guarded by a lock in GetBorderPen2007 and never
        /// disposed here.
        /// </summary>
        private static readonly Dictionary<OfficeColorTheme, Pen> _borderPens2007 = new Dictionary<OfficeColorTheme, Pen>();

        public static Color GetExplorerLineColor()
        {
            switch (GetTheme())
            {
                case OfficeColorTheme.Blue:
                    return Color.FromArgb(101, 147, 207);
                case OfficeColorTheme.Silver:
                case OfficeColorTheme.SilverGray:
                    return Color.FromArgb(165, 172, 181);
                case OfficeColorTheme.Black:
                    return Color.FromArgb(76, 83, 92);
                default:
                    return Color.FromArgb(212, 212, 212);
            }
        }

        /// <summary>
        /// Background of the add-in's panes inside host windows; white from the 2013 host on.
        /// </summary>
        public static Color GetBackgroundColor()
        {
            // The context is checked for null first; without a context the theme path runs, and
            // Default gives SystemColors.Control.
            if (SolvaTraContext.Context != null && SolvaTraContext.Is2013OrAbove())
            {
                return Color.White;
            }
            switch (GetTheme())
            {
                case OfficeColorTheme.Blue:
                    return Color.FromArgb(218, 231, 245);
                case OfficeColorTheme.Silver:
                case OfficeColorTheme.SilverGray:
                    return Color.FromArgb(233, 235, 238);
                case OfficeColorTheme.Black:
                    return Color.FromArgb(83, 83, 83);
                default:
                    return SystemColors.Control;
            }
        }

        /// <summary>
        /// Text color that reads on GetBackgroundColor.
        /// </summary>
        public static Color GetFontColor()
        {
            // GetBrightness is HSL lightness from 0 to 1; the Black theme's (83,83,83) gives about
            // 0.33, so the text is white, while White gives 1.0 and black text.
            return GetBackgroundColor().GetBrightness() < 0.5f ? Color.White : Color.Black;
        }

        /// <summary>
        /// Top color of the vertical gradient painted behind bars before the 2013 host.
        /// </summary>
        public static Color GetGrandiantColor1()
        {
            // The Default case gives White here but SystemColors.Control in GetGrandiantColor2,
            // which keeps a slight gradient.
            switch (GetTheme())
            {
                case OfficeColorTheme.Blue:
                    return Color.FromArgb(227, 239, 255);
                case OfficeColorTheme.Silver:
                case OfficeColorTheme.SilverGray:
                    return Color.FromArgb(243, 244, 246);
                case OfficeColorTheme.Black:
                    return Color.FromArgb(96, 96, 96);
                default:
                    return Color.White;
            }
        }

        /// <summary>
        /// Bottom color of the gradient, see GetGrandiantColor1.
        /// </summary>
        public static Color GetGrandiantColor2()
        {
            switch (GetTheme())
            {
                case OfficeColorTheme.Blue:
                    return Color.FromArgb(199, 223, 255);
                case OfficeColorTheme.Silver:
                case OfficeColorTheme.SilverGray:
                    return Color.FromArgb(214, 218, 223);
                case OfficeColorTheme.Black:
                    return Color.FromArgb(58, 58, 58);
                default:
                    return SystemColors.Control;
            }
        }

        /// <summary>
        /// Pen of the pane borders the 2007 host draws, in the theme's color; one shared pen per
        /// theme, callers must not dispose it.
        /// </summary>
        public static Pen GetBorderPen2007()
        {
            OfficeColorTheme theme = GetTheme();
            // The lookup and the insert both happen under one lock, so concurrent callers create
            // at most one pen per theme.
            lock (_borderPens2007)
            {
                Pen pen;
                if (!_borderPens2007.TryGetValue(theme, out pen))
                {
                    switch (theme)
                    {
                        // SilverGray is not listed here, unlike in the other methods, so it gets
                        // the default pen.
                        case OfficeColorTheme.Silver:
                            pen = new Pen(Color.FromArgb(111, 112, 116));
                            break;
                        case OfficeColorTheme.Black:
                            pen = new Pen(Color.FromArgb(76, 83, 92));
                            break;
                        default:
                            pen = new Pen(Color.FromArgb(101, 147, 207));
                            break;
                    }
                    // Cached by theme, so later calls return this same Pen instance.
                    _borderPens2007[theme] = pen;
                }
                return pen;
            }
        }

        private static OfficeColorTheme GetTheme()
        {
            // The theme is read on each call, so a change in the context shows up at the next
            // call.
            return SolvaTraContext.Context != null ? SolvaTraContext.Context.ColorTheme : OfficeColorTheme.Default;
        }
    }
}
