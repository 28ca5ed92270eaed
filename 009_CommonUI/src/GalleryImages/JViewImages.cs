using System;
using System.Collections.Generic;
using System.Drawing;
using SolvaTra.Common.Objects;

namespace CommonUI.GalleryImages
{
    /// <summary>
    /// Cells of the JViewImages sprite: 16 px squares in a row, in the order of the keys.
    /// </summary>
    public static class JViewImages
    {
        private const int CellSize = 16;
        private static readonly string[] _keys = { "AddToCalendar", "ArrowUp", "Comment", "CorrectAnswer", "CurrentIcon", "GearSimple", "HelpfulAnswer", "Like", "LikeSimple", "ReplySimple", "Share", "ShareNavigation", "UnreadIcon" };
        private static readonly Dictionary<string, Rectangle> _offsets = CreateOffsets();
        private static Image _galleryImage;

        public static Image GalleryImage
        {
            get
            {
                if (_galleryImage == null)
                {
                    _galleryImage = (Image)Properties.Resources.ResourceManager.GetObject("JViewImages");
                }
                return _galleryImage;
            }
        }


        public static GalleryImagePart AddToCalendar
        {
            get { return GetImagePart("AddToCalendar"); }
        }

        public static GalleryImagePart ArrowUp
        {
            get { return GetImagePart("ArrowUp"); }
        }

        public static GalleryImagePart Comment
        {
            get { return GetImagePart("Comment"); }
        }

        public static GalleryImagePart CorrectAnswer
        {
            get { return GetImagePart("CorrectAnswer"); }
        }

        public static GalleryImagePart CurrentIcon
        {
            get { return GetImagePart("CurrentIcon"); }
        }

        public static GalleryImagePart GearSimple
        {
            get { return GetImagePart("GearSimple"); }
        }

        public static GalleryImagePart HelpfulAnswer
        {
            get { return GetImagePart("HelpfulAnswer"); }
        }

        public static GalleryImagePart Like
        {
            get { return GetImagePart("Like"); }
        }

        public static GalleryImagePart LikeSimple
        {
            get { return GetImagePart("LikeSimple"); }
        }

        public static GalleryImagePart ReplySimple
        {
            get { return GetImagePart("ReplySimple"); }
        }

        public static GalleryImagePart Share
        {
            get { return GetImagePart("Share"); }
        }

        public static GalleryImagePart ShareNavigation
        {
            get { return GetImagePart("ShareNavigation"); }
        }

        public static GalleryImagePart UnreadIcon
        {
            get { return GetImagePart("UnreadIcon"); }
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
