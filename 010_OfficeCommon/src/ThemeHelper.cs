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

        private static OfficeColorTheme GetTheme()
        {
            return SolvaTraContext.Context != null ? SolvaTraContext.Context.ColorTheme : OfficeColorTheme.Default;
        }
    }
}
