/*
 * Holds one shared set of drawing resources: fonts built once when the class is first used, fixed
 * colours, and pens and brushes cached per colour on demand. Every font goes through CreateFont,
 * which asks GetInstalledFamily for a family name. GetInstalledFamily reads the system's installed
 * families once into a case-insensitive set and answers from that set afterwards. The same font,
 * pen and brush instances are handed to every caller.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Linq;

namespace CommonUI
{
    /// <summary>
    /// Shared fonts, colours, pens and brushes. A family that is not installed falls back to an installed one.
    /// </summary>
    public static class RenderUtils
    {
        private const string SegoeFamily = "Segoe UI";
        private const string SegoePrintFamily = "Segoe Print";
        private const string ProducteevFamily = "Producteev";

        /// <summary>
        /// These fields must stay above the font fields: static initializers run in textual order,
        /// and CreateFont reads them while the fonts are built.
        /// </summary>
        private static readonly string[] _fallbackFamilies = { "DejaVu Sans", "Arial", "Liberation Sans" };
        /// <summary>
        /// One pen and one brush per colour, made on first request and never removed; GetPen and
        /// GetBrush lock these dictionaries.
        /// </summary>
        private static readonly Dictionary<Color, Pen> _pens = new Dictionary<Color, Pen>();
        private static readonly Dictionary<Color, SolidBrush> _brushes = new Dictionary<Color, SolidBrush>();
        /// <summary>
        /// Null until the first lookup, then the names of all installed families, matched without
        /// regard to case.
        /// </summary>
        private static HashSet<string> _installedFamilies;

        /// <summary>
        /// Sizes are in points, the unit the Font constructor uses when none is given.
        /// </summary>
        public static readonly Font Segoe6Half = CreateFont(SegoeFamily, 6.5f, FontStyle.Regular);
        public static readonly Font Segoe6HalfUnderline = CreateFont(SegoeFamily, 6.5f, FontStyle.Underline);
        public static readonly Font Segoe7 = CreateFont(SegoeFamily, 7f, FontStyle.Regular);
        public static readonly Font Segoe8 = CreateFont(SegoeFamily, 8f, FontStyle.Regular);
        public static readonly Font Segoe8Bold = CreateFont(SegoeFamily, 8f, FontStyle.Bold);
        public static readonly Font Segoe8Underline = CreateFont(SegoeFamily, 8f, FontStyle.Underline);
        public static readonly Font Segoe8BoldUnderline = CreateFont(SegoeFamily, 8f, FontStyle.Bold | FontStyle.Underline);
        public static readonly Font Segoe8Strikeout = CreateFont(SegoeFamily, 8f, FontStyle.Strikeout);
        public static readonly Font Segoe9 = CreateFont(SegoeFamily, 9f, FontStyle.Regular);
        public static readonly Font Segoe9Bold = CreateFont(SegoeFamily, 9f, FontStyle.Bold);
        public static readonly Font Segoe9Underline = CreateFont(SegoeFamily, 9f, FontStyle.Underline);
        public static readonly Font Segoe9BoldUnderline = CreateFont(SegoeFamily, 9f, FontStyle.Bold | FontStyle.Underline);
        public static readonly Font Segoe9Strikeout = CreateFont(SegoeFamily, 9f, FontStyle.Strikeout);
        public static readonly Font Segoe10 = CreateFont(SegoeFamily, 10f, FontStyle.Regular);
        public static readonly Font Segoe10Bold = CreateFont(SegoeFamily, 10f, FontStyle.Bold);
        public static readonly Font Segoe10Underline = CreateFont(SegoeFamily, 10f, FontStyle.Underline);
        public static readonly Font Segoe10BoldUnderline = CreateFont(SegoeFamily, 10f, FontStyle.Bold | FontStyle.Underline);
        public static readonly Font Segoe11 = CreateFont(SegoeFamily, 11f, FontStyle.Regular);
        public static readonly Font Segoe11Bold = CreateFont(SegoeFamily, 11f, FontStyle.Bold);
        public static readonly Font Segoe13 = CreateFont(SegoeFamily, 13f, FontStyle.Regular);
        public static readonly Font Segoe13Bold = CreateFont(SegoeFamily, 13f, FontStyle.Bold);
        public static readonly Font Segoe13Underline = CreateFont(SegoeFamily, 13f, FontStyle.Underline);
        public static readonly Font Segoe13UnderlineBold = CreateFont(SegoeFamily, 13f, FontStyle.Underline | FontStyle.Bold);
        public static readonly Font Segoe13Strikeout = CreateFont(SegoeFamily, 13f, FontStyle.Strikeout);
        /// <summary>
        /// These families fall back like the others, so on a machine without them the text uses an
        /// ordinary sans-serif font.
        /// </summary>
        public static readonly Font SegoePrint10 = CreateFont(SegoePrintFamily, 10f, FontStyle.Regular);
        public static readonly Font SegoePrint10Underline = CreateFont(SegoePrintFamily, 10f, FontStyle.Underline);
        public static readonly Font SegoePrint14 = CreateFont(SegoePrintFamily, 14f, FontStyle.Regular);
        public static readonly Font SegoePrint18 = CreateFont(SegoePrintFamily, 18f, FontStyle.Regular);
        public static readonly Font SegoePrint20Bold = CreateFont(SegoePrintFamily, 20f, FontStyle.Bold);
        public static readonly Font SegoePrint24Bold = CreateFont(SegoePrintFamily, 24f, FontStyle.Bold);
        public static readonly Font ProducteevFont8 = CreateFont(ProducteevFamily, 8f, FontStyle.Regular);
        public static readonly Font ProducteevFont10 = CreateFont(ProducteevFamily, 10f, FontStyle.Regular);
        public static readonly Font ProducteevFont11 = CreateFont(ProducteevFamily, 11f, FontStyle.Regular);
        public static readonly Font ProducteevFont13 = CreateFont(ProducteevFamily, 13f, FontStyle.Regular);
        public static readonly Font ProducteevFont18 = CreateFont(ProducteevFamily, 18f, FontStyle.Regular);

        /// <summary>
        /// Colours are opaque RGB values; BlackColor is a dark grey rather than pure black.
        /// </summary>
        public static readonly Color BlackColor = Color.FromArgb(51, 51, 51);
        public static readonly Color LightBlackColor = Color.FromArgb(119, 119, 119);
        public static readonly Color LinkBlueColor = Color.FromArgb(0, 102, 204);
        public static readonly Color LightBlueColor = Color.FromArgb(77, 166, 255);
        public static readonly Color PaleBlueColor = Color.FromArgb(224, 236, 250);
        public static readonly Color BorderColor = Color.FromArgb(218, 218, 218);
        public static readonly Color LightGreenColor = Color.FromArgb(223, 240, 216);
        public static readonly Color LightRedColor = Color.FromArgb(242, 222, 222);
        public static readonly Color LightYellowColor = Color.FromArgb(252, 248, 227);

        /// <summary>
        /// These two are fixed instances, kept apart from the GetPen and GetBrush caches.
        /// </summary>
        public static readonly Pen BorderPen = new Pen(BorderColor);
        public static readonly Brush OrangeBrush = new SolidBrush(Color.FromArgb(255, 140, 0));

        public static Pen GetPen(Color color)
        {
            // The lock makes lookup and insert one step, so two callers asking for the same new
            // colour get the same pen and no duplicate key is added.
            lock (_pens)
            {
                Pen pen;
                if (!_pens.TryGetValue(color, out pen))
                {
                    pen = new Pen(color);
                    _pens.Add(color, pen);
                }
                // The cached pen goes to every caller, so changing its width or style changes it
                // for all of them.
                return pen;
            }
        }

        public static SolidBrush GetBrush(Color color)
        {
            lock (_brushes)
            {
                SolidBrush brush;
                // Keys use Color equality, which also compares how a colour was made, so a named
                // colour and the same ARGB value from FromArgb get separate brushes.
                if (!_brushes.TryGetValue(color, out brush))
                {
                    brush = new SolidBrush(color);
                    _brushes.Add(color, brush);
                }
                return brush;
            }
        }

        /// <summary>
        /// The font of the given family, or of the first installed fallback family when it is not installed.
        /// </summary>
        public static Font CreateFont(string family, float size, FontStyle style)
        {
            // A new Font is made on each call; only the static fields are shared.
            return new Font(GetInstalledFamily(family), size, style);
        }

        public static string GetInstalledFamily(string family)
        {
            if (_installedFamilies == null)
            {
                // The collection is disposed as soon as the family names are copied into the set.
                using (var fonts = new InstalledFontCollection())
                {
                    _installedFamilies = new HashSet<string>(fonts.Families.Select(f => f.Name), System.StringComparer.OrdinalIgnoreCase);
                }
            }
            if (_installedFamilies.Contains(family))
            {
                return family;
            }
            // Fallbacks are tried in list order, so if the first is missing and Arial is
            // installed, Arial is used; with none installed, the generic sans-serif family's name
            // is returned.
            var fallback = _fallbackFamilies.FirstOrDefault(f => _installedFamilies.Contains(f));
            return fallback ?? FontFamily.GenericSansSerif.Name;
        }
    }
}
