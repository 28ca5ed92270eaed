/*
 * Immutable label with separate foreground and background colours.
 */
using System.Drawing;

namespace SolvaTra.Common.Objects.Producteev
{
    public sealed class ProducteevLabel : ProducteevObjectBase
    {
        public ProducteevLabel(string id, string name, Color foregroundColor, Color backgroundColor)
        {
            Id = id;
            Name = name;
            ForegroundColor = foregroundColor;
            BackgroundColor = backgroundColor;
        }

        public override string Id { get; }

        public override string Name { get; }

        public Color ForegroundColor { get; }

        public Color BackgroundColor { get; }

        /// <summary>
        /// Overrides the base icon colour with BackgroundColor, so the icon takes the label's
        /// background colour rather than ForegroundColor.
        /// </summary>
        public override Color IconColor
        {
            get { return BackgroundColor; }
        }
    }
}
