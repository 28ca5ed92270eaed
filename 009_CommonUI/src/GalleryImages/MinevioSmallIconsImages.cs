using System.Drawing;
using SolvaTra.Common.Objects;

namespace CommonUI.GalleryImages
{
    /// <summary>
    /// Cells of the MinevioSmallIcons sprite: 16 px squares in a row, in the order of the keys.
    /// </summary>
    public static class MinevioSmallIconsImages
    {
        private static readonly GallerySprite _sprite = new GallerySprite("MinevioSmallIcons", 16, "document", "spreadsheet", "presentation", "pdf", "image", "video", "audio", "archive", "text", "discussion", "question", "idea", "file", "folder", "link", "event", "task", "user", "group", "status", "message", "generic");

        public static Image GalleryImage
        {
            get { return _sprite.Image; }
        }

        /// <summary>
        /// The cell of the key, or of "generic" for an unknown or empty key.
        /// </summary>
        public static Rectangle GetOffset(string key)
        {
            Rectangle offset;
            return key != null && _sprite.TryGetOffset(key.TrimStart('.'), out offset) ? offset : _sprite.GetOffset("generic");
        }

        public static GalleryImagePart GetImagePart(string key)
        {
            return _sprite.GetImagePart(GetOffset(key));
        }
    }
}
