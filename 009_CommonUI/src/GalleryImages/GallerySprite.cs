/*
 * Maps key names to square cells laid side by side in one resource image, which it loads by name
 * on first access and then keeps. Offsets are computed once in the constructor, and GetImagePart
 * wraps the image and a cell rectangle.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using SolvaTra.Common.Objects;

namespace CommonUI.GalleryImages
{
    /// <summary>
    /// A sprite of square cells in a row, in the order of its keys, loaded from the resources on first use.
    /// </summary>
    internal sealed class GallerySprite
    {
        private readonly string _resourceName;
        /// <summary>
        /// Keys are matched ignoring case, and a repeated key keeps the later position.
        /// </summary>
        private readonly Dictionary<string, Rectangle> _offsets = new Dictionary<string, Rectangle>(StringComparer.OrdinalIgnoreCase);
        private Image _image;

        public GallerySprite(string resourceName, int cellSize, params string[] keys)
        {
            _resourceName = resourceName;
            for (var i = 0; i < keys.Length; i++)
            {
                _offsets[keys[i]] = new Rectangle(i * cellSize, 0, cellSize, cellSize);
            }
        }

        public Image Image
        {
            // Loaded once from the project resources by name and kept; a missing resource gives
            // null, so the load is tried again on the next access.
            get { return _image ?? (_image = (Image)Properties.Resources.ResourceManager.GetObject(_resourceName)); }
        }

        public bool TryGetOffset(string key, out Rectangle offset)
        {
            return _offsets.TryGetValue(key, out offset);
        }

        public Rectangle GetOffset(string key)
        {
            // Throws KeyNotFoundException for an unknown key; TryGetOffset is the form that does
            // not throw.
            return _offsets[key];
        }

        public GalleryImagePart GetImagePart(Rectangle offset)
        {
            return new GalleryImagePart(Image, offset);
        }
    }
}
