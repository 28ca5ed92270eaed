/*
 * Gives named access to 48×48 social-provider tiles inside one shared gallery image. It uses the
 * same lazy, case-insensitive key table as the big-icon gallery: the table is filled on the first
 * lookup, and an unknown key is logged and mapped to the first tile.
 */
using SolvaTra.Common.Objects;
using SolvaTra.Common.Logging;
using EltaRel.Properties;
using System.Collections.Generic;
using System.Drawing;

namespace EltaRel.UI {
	public static class SocialImages {
		public static Image GalleryImage {
			get {
				return CachedResources.Social;
			}
		}

		private static readonly Dictionary<string, Rectangle> _offsets = new Dictionary<string, Rectangle>(System.StringComparer.InvariantCultureIgnoreCase);

		public static IEnumerable<string> ImagePartsKeys {
			get { InitOffsets(); return _offsets.Keys; }
		}
		/// <summary>
		/// Each of these properties builds a new part on every access by passing its fixed key to
		/// GetOffset.
		/// </summary>
		public static GalleryImagePart Facebook {
			get { return new GalleryImagePart(GalleryImage, GetOffset("Facebook")); }
		}
		public static GalleryImagePart Minevio {
			get { return new GalleryImagePart(GalleryImage, GetOffset("Minevio")); }
		}
		public static GalleryImagePart Linkin {
			get { return new GalleryImagePart(GalleryImage, GetOffset("Linkin")); }
		}
		public static GalleryImagePart Mail {
			get { return new GalleryImagePart(GalleryImage, GetOffset("Mail")); }
		}
		public static GalleryImagePart Twitter {
			get { return new GalleryImagePart(GalleryImage, GetOffset("Twitter")); }
		}
		public static GalleryImagePart GetImagePart(string key) {
			return new GalleryImagePart(GalleryImage, GetOffset(key));
		}


		public static Rectangle GetOffset(string key) {
			InitOffsets();
			Rectangle offset;
			// The empty check guards TryGetValue, which throws on a null key.
			if (!string.IsNullOrEmpty(key) && _offsets.TryGetValue(key, out offset))
				return offset;
			_log.WarnFormat("No image offset found for requested key in Social [{0}]", key);
			// This is the same rectangle as "Facebook", so a bad key draws that tile.
			return new Rectangle(1, 1, 48, 48);
		}

		private static void InitOffsets() {
			// Tiles sit in one row, each 48 px wide with a 1 px gap, so tile n starts at 1 + 49·n.
			// For example, "Mail" is n = 3, which gives x = 148.
			if (_offsets.Count == 0) {
				_offsets["Facebook"] = new Rectangle(1, 1, 48, 48);
				_offsets["Minevio"] = new Rectangle(50, 1, 48, 48);
				_offsets["Linkin"] = new Rectangle(99, 1, 48, 48);
				_offsets["Mail"] = new Rectangle(148, 1, 48, 48);
				_offsets["Twitter"] = new Rectangle(197, 1, 48, 48);
			}
		}
		private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	}
}
