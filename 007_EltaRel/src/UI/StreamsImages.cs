/*
 * Serves icons cut from one embedded sprite image, CachedResources.Streams, by looking up a
 * name-to-rectangle table. The table is a case-insensitive dictionary filled on first use by
 * InitOffsets. The named properties and GetImagePart pair the sprite with a rectangle in a
 * GalleryImagePart. An unknown, null or empty key logs a warning and gets the "All" rectangle.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using SolvaTra.Common;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using EltaRel.Properties;

namespace EltaRel.UI
{
    /// <summary>
    /// Provides access to Streams embedded gallery images
    /// </summary>
    public static class StreamsImages
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Keys are case-insensitive, so "mentions" finds the "Mentions" entry.
        /// </summary>
        private static readonly Dictionary<string, Rectangle> _offsets = new Dictionary<string, Rectangle>(StringComparer.InvariantCultureIgnoreCase);

        public static Image GalleryImage
        {
            get { return CachedResources.Streams; }
        }

        /// <summary>
        /// Returns all the keys of images that we got in the embedded resource.
        /// </summary>
        public static IEnumerable<string> ImagePartsKeys
        {
            get
            {
                // The table is filled before its keys are returned, so the first caller sees all
                // eight names.
                InitOffsets();
                return _offsets.Keys;
            }
        }

        public static GalleryImagePart All
        {
            get { return new GalleryImagePart(GalleryImage, GetOffset("All")); }
        }

        public static GalleryImagePart Mentions
        {
            get { return new GalleryImagePart(GalleryImage, GetOffset("Mentions")); }
        }

        public static GalleryImagePart Messages
        {
            get { return new GalleryImagePart(GalleryImage, GetOffset("Messages")); }
        }

        public static GalleryImagePart Read
        {
            get { return new GalleryImagePart(GalleryImage, GetOffset("Read")); }
        }

        public static GalleryImagePart Shares
        {
            get { return new GalleryImagePart(GalleryImage, GetOffset("Shares")); }
        }

        public static GalleryImagePart Stream
        {
            get { return new GalleryImagePart(GalleryImage, GetOffset("Stream")); }
        }

        public static GalleryImagePart Unread
        {
            get { return new GalleryImagePart(GalleryImage, GetOffset("Unread")); }
        }

        public static GalleryImagePart User
        {
            get { return new GalleryImagePart(GalleryImage, GetOffset("User")); }
        }

        public static GalleryImagePart GetImagePart(string key)
        {
            return new GalleryImagePart(GalleryImage, GetOffset(key));
        }

        /// <summary>
        /// A null or empty key skips the lookup, since TryGetValue throws on null. Example: "Read"
        /// returns (15,15,13,13), while "Foo" logs a warning and returns (1,1,13,13), the same as
        /// "All".
        /// </summary>
        public static Rectangle GetOffset(string key)
        {
            InitOffsets();

            Rectangle offset;
            if (!string.IsNullOrEmpty(key) && _offsets.TryGetValue(key, out offset))
            {
                return offset;
            }

            // Return the first image
            _log.WarnFormat("No image offset found for requested key in Streams [{0}]", key);
            return new Rectangle(1, 1, 13, 13);
        }

        /// <summary>
        /// The sprite is a 4-by-2 grid of 13x13 cells on a 14-pixel pitch: columns at x 1, 15, 29
        /// and 43, rows at y 1 and 15. The table is filled only while it is empty.
        /// </summary>
        private static void InitOffsets()
        {
            if (_offsets.Count == 0)
            {
                _offsets["All"] = new Rectangle(1, 1, 13, 13);
                _offsets["Mentions"] = new Rectangle(1, 15, 13, 13);
                _offsets["Messages"] = new Rectangle(15, 1, 13, 13);
                _offsets["Read"] = new Rectangle(15, 15, 13, 13);
                _offsets["Shares"] = new Rectangle(29, 1, 13, 13);
                _offsets["Stream"] = new Rectangle(29, 15, 13, 13);
                _offsets["Unread"] = new Rectangle(43, 1, 13, 13);
                _offsets["User"] = new Rectangle(43, 15, 13, 13);
            }
        }
    }
}
