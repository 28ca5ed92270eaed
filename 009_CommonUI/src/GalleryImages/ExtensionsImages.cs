using System.Drawing;
using SolvaTra.Common.Objects;

namespace CommonUI.GalleryImages
{
    /// <summary>
    /// Cells of the ExtensionsImages sprite: 16 px squares in a row, in the order of the keys.
    /// </summary>
    public static class ExtensionsImages
    {
        private static readonly GallerySprite _sprite = new GallerySprite("ExtensionsImages", 16, "doc", "docx", "xls", "xlsx", "ppt", "pptx", "pdf", "txt", "zip", "rar", "jpg", "png", "gif", "msg", "eml", "file");

        public static Image GalleryImage
        {
            get { return _sprite.Image; }
        }

        /// <summary>
        /// The cell of the key, or of "file" for an unknown or empty key.
        /// </summary>
        public static Rectangle GetOffset(string key)
        {
            Rectangle offset;
            return key != null && _sprite.TryGetOffset(key.TrimStart('.'), out offset) ? offset : _sprite.GetOffset("file");
        }

        public static GalleryImagePart GetImagePart(string key)
        {
            return _sprite.GetImagePart(GetOffset(key));
        }
    }
}
