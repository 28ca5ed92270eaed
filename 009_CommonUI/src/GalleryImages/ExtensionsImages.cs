using System;
using System.Collections.Generic;
using System.Drawing;
using SolvaTra.Common.Objects;

namespace CommonUI.GalleryImages
{
    /// <summary>
    /// Cells of the ExtensionsImages sprite: 16 px squares in a row, in the order of the keys.
    /// </summary>
    public static class ExtensionsImages
    {
        private const int CellSize = 16;
        private static readonly string[] _keys = { "doc", "docx", "xls", "xlsx", "ppt", "pptx", "pdf", "txt", "zip", "rar", "jpg", "png", "gif", "msg", "eml", "file" };
        private static readonly Dictionary<string, Rectangle> _offsets = CreateOffsets();
        private static Image _galleryImage;

        public static Image GalleryImage
        {
            get
            {
                if (_galleryImage == null)
                {
                    _galleryImage = (Image)Properties.Resources.ResourceManager.GetObject("ExtensionsImages");
                }
                return _galleryImage;
            }
        }


        /// <summary>
        /// The cell of the key, or of "file" for an unknown or empty key.
        /// </summary>
        public static Rectangle GetOffset(string key)
        {
            Rectangle offset;
            return key != null && _offsets.TryGetValue(key.TrimStart('.'), out offset) ? offset : _offsets["file"];
        }

        public static GalleryImagePart GetImagePart(string key)
        {
            return new GalleryImagePart(GalleryImage, GetOffset(key));
        }

        private static Dictionary<string, Rectangle> CreateOffsets()
        {
            var offsets = new Dictionary<string, Rectangle>(StringComparer.OrdinalIgnoreCase);
            for (var i = 0; i < _keys.Length; i++)
            {
                offsets[_keys[i]] = new Rectangle(i * CellSize, 0, CellSize, CellSize);
            }
            return offsets;
        }
    }
}
