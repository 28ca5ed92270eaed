/*
 * Names the eight 16 px cells of the Common16Images resource sprite. Each property builds a new
 * GalleryImagePart over the one shared image, which loads on first use. Keys match ignoring case,
 * and an unknown key throws KeyNotFoundException.
 */
using System.Drawing;
using SolvaTra.Common.Objects;

namespace CommonUI.GalleryImages
{
    /// <summary>
    /// Cells of the Common16Images sprite: 16 px squares in a row, in the order of the keys.
    /// </summary>
    public static class Common16Images
    {
        /// <summary>
        /// Cells follow key order at 16 px steps, so ExternalUser at index 5 is Rectangle(80, 0,
        /// 16, 16). Gear and Question share names with Common13Images but are separate cells of
        /// this image.
        /// </summary>
        private static readonly GallerySprite _sprite = new GallerySprite("Common16Images", 16, "All", "Appointment", "Attachment", "Contact", "Email", "ExternalUser", "Gear", "Question");

        public static Image GalleryImage
        {
            get { return _sprite.Image; }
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
            return _sprite.GetOffset(key);
        }

        public static GalleryImagePart GetImagePart(string key)
        {
            return _sprite.GetImagePart(GetOffset(key));
        }
    }
}
