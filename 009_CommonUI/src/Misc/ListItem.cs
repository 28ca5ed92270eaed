/*
 * Pairs a value with the text and optional image shown for it in a popup list. The list draws the
 * image only when HasImage is set and writes ToString as the row's text.
 */
using SolvaTra.Common.Objects;

namespace CommonUI.Misc
{
    /// <summary>
    /// An option of a popup list: text and/or image for a value.
    /// </summary>
    public class ListItem<T>
    {
        public ListItem(string text, T value)
        {
            Text = text;
            Value = value;
        }

        public ListItem(GalleryImagePart image, T value)
            : this(image, null, value)
        {
        }

        public ListItem(GalleryImagePart image, string text, T value)
        {
            Image = image;
            // HasImage is fixed here, so a part with no Image is kept but not drawn.
            HasImage = image.Image != null;
            Text = text;
            Value = value;
        }

        public string Text { get; private set; }

        public T Value { get; private set; }

        public GalleryImagePart Image { get; private set; }

        public bool HasImage { get; private set; }

        public override string ToString()
        {
            // With no text, the value's own text is shown, and a null value gives an empty string.
            return Text ?? (Value != null ? Value.ToString() : string.Empty);
        }
    }
}
