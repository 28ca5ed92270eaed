/*
 * Maps icon key strings to 24×24 tile rectangles inside one shared gallery image, so a caller can
 * draw a single icon from the sprite. The key table is filled lazily by InitOffsets on the first
 * call to ImagePartsKeys or GetOffset. GetImagePart pairs the gallery image with the rectangle
 * that GetOffset returns. Unknown, null or empty keys never throw: they are logged and answered
 * with the first tile's rectangle.
 */
using EltaRel.Properties;
using SolvaTra.Common.Logging;
using System.Collections.Generic;
using System.Drawing;
using SolvaTra.Common.Objects;

namespace EltaRel.UI {
	/// <summary>
	/// Tiles lie in one row at y = 1, each 24 px wide with a 1 px gap, so tile n starts at x = 1 +
	/// 25·n. Several keys share one tile, so the table has more keys than distinct tiles.
	/// </summary>
	public static class MinevioBigIconsImages {
		/// <summary>
		/// CachedResources supplies this image on every call, and GetImagePart combines it with the
		/// rectangle for one key.
		/// </summary>
		public static Image GalleryImage {
			get { return CachedResources.MinevioBigIcons; }
		}

		/// <summary>
		/// Lookups ignore case, so "MINEVIO-ICON-BLOG" finds the same tile as "minevio-icon-blog".
		/// </summary>
		private static readonly Dictionary<string, Rectangle> _offsets = new Dictionary<string, Rectangle>(System.StringComparer.InvariantCultureIgnoreCase);

		/// <summary>
		/// InitOffsets runs first so the enumeration is never empty. It includes the "0default"
		/// entry and every alias key that points at an already listed tile.
		/// </summary>
		public static IEnumerable<string> ImagePartsKeys {
			get { InitOffsets(); return _offsets.Keys; }
		}
		/// <summary>
		/// The rectangle comes from GetOffset, so an unknown key yields a part showing the first
		/// tile instead of failing.
		/// </summary>
		public static GalleryImagePart GetImagePart(string key) {
			return new GalleryImagePart(GalleryImage, GetOffset(key));
		}


		/// <summary>
		/// Returns the tile rectangle for a key, ignoring case. A null, empty or unknown key logs a
		/// warning and falls back to the first tile, so callers always get a usable rectangle.
		/// </summary>
		public static Rectangle GetOffset(string key) {
			InitOffsets();
			Rectangle offset;
			// The null or empty check must come first because Dictionary.TryGetValue throws
			// ArgumentNullException on a null key.
			if (!string.IsNullOrEmpty(key) && _offsets.TryGetValue(key, out offset))
				return offset;
			_log.WarnFormat("No image offset found for requested key in MinevioBigIcons [{0}]", key);
			// This is the same rectangle as "0default", "minevio-icon-thread" and
			// "minevio-icon-discussion", so a missing key draws that tile.
			return new Rectangle(1, 1, 24, 24);
		}

		/// <summary>
		/// The table is filled only while it is empty, and entries are added nowhere else, so later
		/// calls stop at the Count check.
		/// </summary>
		private static void InitOffsets() {
			if (_offsets.Count == 0) {
				// Worked example: "minevio-icon-calendar" is distinct tile n = 8, so x = 1 + 25·8
				// = 201, which matches its entry below.
				_offsets["0default"] = new Rectangle(1, 1, 24, 24);
				_offsets["minevio-icon-thread"] = new Rectangle(1, 1, 24, 24);
				_offsets["minevio-icon-discussion"] = new Rectangle(1, 1, 24, 24);
				_offsets["minevio-icon-announcement"] = new Rectangle(26, 1, 24, 24);
				_offsets["minevio-icon-appmarket"] = new Rectangle(51, 1, 24, 24);
				// Both blog keys point at x = 76 and therefore draw the same tile.
				_offsets["minevio-icon-blog"] = new Rectangle(76, 1, 24, 24);
				_offsets["minevio-icon-blogpost"] = new Rectangle(76, 1, 24, 24);
				_offsets["minevio-icon-blog-comment"] = new Rectangle(101, 1, 24, 24);
				_offsets["minevio-icon-bookmark"] = new Rectangle(126, 1, 24, 24);
				_offsets["minevio-icon-bookmark-ribbon"] = new Rectangle(151, 1, 24, 24);
				_offsets["minevio-icon-bookmark-ribbon-grey"] = new Rectangle(176, 1, 24, 24);
				_offsets["minevio-icon-calendar"] = new Rectangle(201, 1, 24, 24);
				_offsets["minevio-icon-casethread"] = new Rectangle(226, 1, 24, 24);
				_offsets["minevio-icon-chat"] = new Rectangle(251, 1, 24, 24);
				_offsets["minevio-icon-checkpoint"] = new Rectangle(276, 1, 24, 24);
				_offsets["minevio-icon-comment"] = new Rectangle(301, 1, 24, 24);
				_offsets["minevio-icon-direct-message"] = new Rectangle(326, 1, 24, 24);
				_offsets["minevio-icon-discussion-bridged"] = new Rectangle(351, 1, 24, 24);
				_offsets["minevio-icon-discussion-correct"] = new Rectangle(376, 1, 24, 24);
				_offsets["minevio-icon-discussion-correct-bridged"] = new Rectangle(376, 1, 24, 24);
				_offsets["minevio-icon-discussion-helpful"] = new Rectangle(401, 1, 24, 24);
				_offsets["minevio-icon-discussion-helpful-bridged"] = new Rectangle(401, 1, 24, 24);
				_offsets["minevio-icon-discussion-question"] = new Rectangle(426, 1, 24, 24);
				_offsets["minevio-icon-discussion-question-bridged"] = new Rectangle(451, 1, 24, 24);
				_offsets["minevio-icon-doctype-acrobat"] = new Rectangle(476, 1, 24, 24);
				_offsets["minevio-icon-doctype-compressed"] = new Rectangle(501, 1, 24, 24);
				_offsets["minevio-icon-doctype-document"] = new Rectangle(526, 1, 24, 24);
				_offsets["minevio-icon-doctype-generic"] = new Rectangle(551, 1, 24, 24);
				_offsets["minevio-icon-doctype-image"] = new Rectangle(576, 1, 24, 24);
				_offsets["minevio-icon-doctype-presentation"] = new Rectangle(601, 1, 24, 24);
				_offsets["minevio-icon-doctype-spreadsheet"] = new Rectangle(626, 1, 24, 24);
				_offsets["minevio-icon-doctype-text"] = new Rectangle(651, 1, 24, 24);
				_offsets["minevio-icon-doctype-video"] = new Rectangle(676, 1, 24, 24);
				_offsets["minevio-icon-document"] = new Rectangle(701, 1, 24, 24);
				_offsets["minevio-icon-document-comment"] = new Rectangle(726, 1, 24, 24);
				_offsets["minevio-icon-document-upload"] = new Rectangle(751, 1, 24, 24);
				_offsets["minevio-icon-event"] = new Rectangle(776, 1, 24, 24);
				_offsets["minevio-icon-external-site"] = new Rectangle(801, 1, 24, 24);
				_offsets["minevio-icon-folder"] = new Rectangle(826, 1, 24, 24);
				_offsets["minevio-icon-formatted-text"] = new Rectangle(851, 1, 24, 24);
				_offsets["minevio-icon-friend"] = new Rectangle(876, 1, 24, 24);
				_offsets["minevio-icon-friend-add"] = new Rectangle(901, 1, 24, 24);
				_offsets["minevio-icon-friend-applylabels"] = new Rectangle(926, 1, 24, 24);
				_offsets["minevio-icon-group"] = new Rectangle(951, 1, 24, 24);
				_offsets["minevio-icon-group-edit"] = new Rectangle(976, 1, 24, 24);
				_offsets["minevio-icon-group-secret2"] = new Rectangle(1001, 1, 24, 24);
				_offsets["minevio-icon-history"] = new Rectangle(1026, 1, 24, 24);
				_offsets["minevio-icon-html"] = new Rectangle(1051, 1, 24, 24);
				_offsets["minevio-icon-idea"] = new Rectangle(1076, 1, 24, 24);
				_offsets["minevio-icon-label-frame"] = new Rectangle(1101, 1, 24, 24);
				_offsets["minevio-icon-market"] = new Rectangle(1126, 1, 24, 24);
				_offsets["minevio-icon-observation"] = new Rectangle(1151, 1, 24, 24);
				_offsets["minevio-icon-people"] = new Rectangle(1176, 1, 24, 24);
				_offsets["minevio-icon-poll"] = new Rectangle(1201, 1, 24, 24);
				_offsets["minevio-icon-poll-comment"] = new Rectangle(1226, 1, 24, 24);
				_offsets["minevio-icon-profile"] = new Rectangle(1251, 1, 24, 24);
				_offsets["minevio-icon-project"] = new Rectangle(1276, 1, 24, 24);
				_offsets["minevio-icon-project-status-complete"] = new Rectangle(1301, 1, 24, 24);
				_offsets["minevio-icon-project-status-high"] = new Rectangle(1326, 1, 24, 24);
				_offsets["minevio-icon-project-status-low"] = new Rectangle(1351, 1, 24, 24);
				_offsets["minevio-icon-project-status-med"] = new Rectangle(1376, 1, 24, 24);
				_offsets["minevio-icon-rss"] = new Rectangle(1401, 1, 24, 24);
				_offsets["minevio-icon-search"] = new Rectangle(1426, 1, 24, 24);
				// This key is an alias for the search icon and shares its x = 1426 tile.
				_offsets["minevio-icon-magnifyingglass"] = new Rectangle(1426, 1, 24, 24);
				_offsets["minevio-icon-share"] = new Rectangle(1451, 1, 24, 24);
				_offsets["minevio-icon-space"] = new Rectangle(1476, 1, 24, 24);
				_offsets["minevio-icon-userbar-nav"] = new Rectangle(1476, 1, 24, 24);
				_offsets["minevio-icon-status"] = new Rectangle(1501, 1, 24, 24);
				_offsets["minevio-icon-tag"] = new Rectangle(1526, 1, 24, 24);
				_offsets["minevio-icon-taggroup"] = new Rectangle(1551, 1, 24, 24);
				_offsets["minevio-icon-task"] = new Rectangle(1576, 1, 24, 24);
				_offsets["minevio-icon-video"] = new Rectangle(1601, 1, 24, 24);
				_offsets["minevio-icon-video-comment"] = new Rectangle(1626, 1, 24, 24);
				// The last tile ends at x = 1651 + 24 = 1675, so every rectangle lies inside the
				// gallery image only if the image is at least that wide.
				_offsets["minevio-icon-viewpoint"] = new Rectangle(1651, 1, 24, 24);
			}
		}

		/// <summary>
		/// Gets a logger named after this class. GetOffset uses it to report keys missing from the
		/// table.
		/// </summary>
		private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	}
}
