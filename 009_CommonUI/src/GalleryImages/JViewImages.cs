/*
 * Names the thirteen 16 px cells of the JViewImages resource sprite. Each property looks up its
 * key in the shared GallerySprite and returns a new GalleryImagePart over the same sprite image.
 * That image is loaded from the resources on the first part or GalleryImage request. GetOffset and
 * GetImagePart accept any key, ignoring case.
 */
using System.Drawing;
using SolvaTra.Common.Objects;

namespace CommonUI.GalleryImages
{
    /// <summary>
    /// Cells of the JViewImages sprite: 16 px squares in a row, in the order of the keys.
    /// </summary>
    public static class JViewImages
    {
        /// <summary>
        /// Keys map to cells by position: index i starts at x = 16 * i, so Like (index 7) is
        /// Rectangle(112, 0, 16, 16) and UnreadIcon (index 12) starts at 192. Inserting or
        /// reordering a key moves every cell after it, so the list must follow the layout of the
        /// resource image.
        /// </summary>
        private static readonly GallerySprite _sprite = new GallerySprite("JViewImages", 16, "AddToCalendar", "ArrowUp", "Comment", "CorrectAnswer", "CurrentIcon", "GearSimple", "HelpfulAnswer", "Like", "LikeSimple", "ReplySimple", "Share", "ShareNavigation", "UnreadIcon");

        public static Image GalleryImage
        {
            get { return _sprite.Image; }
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
            return _sprite.GetOffset(key);
        }

        /// <summary>
        /// An unknown key throws KeyNotFoundException from the dictionary lookup.
        /// </summary>
        public static GalleryImagePart GetImagePart(string key)
        {
            return _sprite.GetImagePart(GetOffset(key));
        }
    }
}
