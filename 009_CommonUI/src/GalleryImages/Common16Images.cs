using System;
using System.Collections.Generic;
using System.Drawing;
using SolvaTra.Common.Objects;

namespace CommonUI.GalleryImages
{
    /// <summary>
    /// Cells of the Common16Images sprite: 16 px squares in a row, in the order of the keys.
    /// </summary>
    public static class Common16Images
    {
        private const int CellSize = 16;
        private static readonly string[] _keys = { "All", "Appointment", "Attachment", "Contact", "Email", "ExternalUser", "Gear", "Question" };
        private static readonly Dictionary<string, Rectangle> _offsets = CreateOffsets();
        private static Image _galleryImage;

        public static Image GalleryImage
        {
            get
            {
                if (_galleryImage == null)
                {
                    _galleryImage = (Image)Properties.Resources.ResourceManager.GetObject("Common16Images");
                }
                return _galleryImage;
            }
        }


        public static GalleryImagePart All
        {
            get { return GetImagePart("All"); }
        }

        public static GalleryImagePart Appointment
        {
            get { return GetImagePart("Appointment"); }
        }

        public static GalleryImagePart Attachment
        {
            get { return GetImagePart("Attachment"); }
        }

        public static GalleryImagePart Contact
        {
            get { return GetImagePart("Contact"); }
        }

        public static GalleryImagePart Email
        {
            get { return GetImagePart("Email"); }
        }

        public static GalleryImagePart ExternalUser
        {
            get { return GetImagePart("ExternalUser"); }
        }

        public static GalleryImagePart Gear
        {
            get { return GetImagePart("Gear"); }
        }

        public static GalleryImagePart Question
        {
            get { return GetImagePart("Question"); }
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
