/*
 * Scales pixel values by the screen's horizontal DPI relative to 96, for ints, sizes, points and
 * paddings. The factor is measured once and cached for the life of the process, and every overload
 * goes through the int version.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CommonUI
{
    public static class HiDpiUtils
    {
        private static float? _highDpiScale;

        public static float HighDpiScale
        {
            get
            {
                // Falls back to 1 (no scaling) if a screen Graphics cannot be created; for
                // example, 144 dpi gives a factor of 1.5.
                if (_highDpiScale == null)
                {
                    try
                    {
                        using (var g = Graphics.FromHwnd(IntPtr.Zero))
                        {
                            _highDpiScale = g.DpiX / 96f;
                        }
                    }
                    catch (Exception)
                    {
                        _highDpiScale = 1f;
                    }
                }
                return _highDpiScale.Value;
            }
        }

        public static int ScaleValue(this int value)
        {
            // Math.Round rounds halves to even: at a factor of 1.25, 10 becomes 12.5 and then 12,
            // while 13 becomes 16.25 and then 16.
            return (int)Math.Round(value * HighDpiScale);
        }

        public static Size ScaleValue(this Size value)
        {
            return new Size(value.Width.ScaleValue(), value.Height.ScaleValue());
        }

        public static Point ScaleValue(this Point value)
        {
            return new Point(value.X.ScaleValue(), value.Y.ScaleValue());
        }

        public static Padding ScaleValue(this Padding value)
        {
            return new Padding(value.Left.ScaleValue(), value.Top.ScaleValue(), value.Right.ScaleValue(), value.Bottom.ScaleValue());
        }

        /// <summary>
        /// Scales the control's current height in place, so calling it twice scales twice.
        /// </summary>
        public static void ScaleHeight(Control control)
        {
            control.Height = control.Height.ScaleValue();
        }
    }
}
