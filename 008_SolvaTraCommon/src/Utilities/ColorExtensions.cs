using System.Drawing;

namespace SolvaTra.Common.Utilities
{
    public static class ColorExtensions
    {
        /// <summary>
        /// Every channel at or above this counts as white for drawing: such a colour does not show on white.
        /// </summary>
        private const int WhiteThreshold = 240;

        public static bool IsColorExceedsWhiteThreshold(this Color color)
        {
            return color.R >= WhiteThreshold && color.G >= WhiteThreshold && color.B >= WhiteThreshold;
        }
    }
}
