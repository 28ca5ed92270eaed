using System;
using System.Collections.Generic;
using System.Drawing;
using SolvaTra.Common.Objects;

namespace CommonUI.GalleryImages
{
    /// <summary>
    /// Cells of the Common13Images sprite: 13 px squares in a row, in the order of the keys.
    /// </summary>
    public static class Common13Images
    {
        private const int CellSize = 13;
        private static readonly string[] _keys = { "Close", "Gear", "Question", "Search", "SearchGrey", "Wait" };
        private static readonly Dictionary<string, Rectangle> _offsets = CreateOffsets();
        private static Image _galleryImage;

        public static Image GalleryImage
        {
            get
            {
                if (_galleryImage == null)
                {
                    _galleryImage = (Image)Properties.Resources.ResourceManager.GetObject("Common13Images");
                }
                return _galleryImage;
            }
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
            return _offsets[key];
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
