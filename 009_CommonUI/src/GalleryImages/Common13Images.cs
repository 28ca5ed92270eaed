/*
 * Names the six 13 px cells of the Common13Images resource sprite and returns each one as a
 * GalleryImagePart over the one shared sprite image. Every property and GetImagePart go through
 * the shared GallerySprite, so keys match ignoring case and an unknown key throws.
 */
using System.Drawing;
using SolvaTra.Common.Objects;

namespace CommonUI.GalleryImages
{
    /// <summary>
    /// Cells of the Common13Images sprite: 13 px squares in a row, in the order of the keys.
    /// </summary>
    public static class Common13Images
    {
        /// <summary>
        /// Cell order must match the image: Search is index 3, so its offset is Rectangle(39, 0,
        /// 13, 13).
        /// </summary>
        private static readonly GallerySprite _sprite = new GallerySprite("Common13Images", 13, "Close", "Gear", "Question", "Search", "SearchGrey", "Wait");

        public static Image GalleryImage
        {
            get { return _sprite.Image; }
        }

        public static GalleryImagePart Close
        {
            get { return GetImagePart("Close"); }
        }

        public static GalleryImagePart Gear
        {
            get { return GetImagePart("Gear"); }
        }

        public static GalleryImagePart Question
        {
            get { return GetImagePart("Question"); }
        }

        public static GalleryImagePart Search
        {
            get { return GetImagePart("Search"); }
        }

        public static GalleryImagePart SearchGrey
        {
            get { return GetImagePart("SearchGrey"); }
        }

        public static GalleryImagePart Wait
        {
            get { return GetImagePart("Wait"); }
        }

        public static Rectangle GetOffset(string key)
        {
            return _sprite.GetOffset(key);
        }

        public static GalleryImagePart GetImagePart(string key)
        {
            return _sprite.GetImagePart(GetOffset(key));
        }
    }
}
