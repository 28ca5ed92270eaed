using System;
using System.Drawing;
using System.Reflection;
using CommonUI;
using CommonUI.GalleryImages;
using CommonUI.LightUi;
using CommonUI.Properties;
using SolvaTra.Common.Cache;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common.Strings;
using System.Windows.Forms;
using LightImageDefault = CommonUI.LightUi.LightImageDefault;

namespace EltaRel.UI.Streams
{
	internal sealed class StreamItem : LightContainer
	{
		private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		private readonly LightImageDefault _avatarImage;
		private readonly LightLabel _nameLabel;
		private readonly LightImage _iconImage;
		private readonly LightImage _externalObjectImage;
		private readonly LightImage _unreadImage;
		private readonly LightLabel _titleLabel;
		private readonly LightLabel _timeLabel;

		private bool _isInbox, _isRead, _isHovered, _isSelected, _drawLine;

		#region Properties

		public bool IsRead
		{
			get { return _isRead; }
		}

		public bool IsHovered
		{
			get { return _isHovered; }
			set { _isHovered = value; }
		}

		public bool IsSelected
		{
			get
			{
				return _isSelected;
			}
			set
			{
				_isSelected = value;
			}
		}

		public bool DrawLine 
		{ 
			get { return _drawLine; }
			set { _drawLine = value; }
		}

		#endregion

		#region Ctor

		public StreamItem(Control parent)
			: base(parent, true, false)
		{
			_avatarImage = new LightImageDefault(CachedResources.AvatarDefault, false)
		    {
				SizeMode = LightImageSizeMode.AutoSize,
				Size = HiDpiUtils.ScaleValue(new Size(22, 22))
			};
			AddChildControl(_avatarImage);

			_nameLabel = new LightLabel(null, RenderUtils.Segoe11, RenderUtils.BlackColor, false);
			AddChildControl(_nameLabel);

			_timeLabel = new LightLabel(null, RenderUtils.Segoe7, Color.Gray, false);
			AddChildControl(_timeLabel);

			_iconImage = new LightImage(null, false)
			{
				Size = HiDpiUtils.ScaleValue(new Size(16, 16)),
				SourceSize = new Size(18, 18)
			};
			AddChildControl(_iconImage);

			_externalObjectImage = new LightImage(null, false)
			                       	{
			                       		SizeMode = LightImageSizeMode.AlignLeft,
			                       		Size = HiDpiUtils.ScaleValue(new Size(16, 16)),
			                       		SourceSize = new Size(18, 18)
			                       	};
			AddChildControl(_externalObjectImage);

			_unreadImage = new LightImage(StreamsImages.Unread, false)
			{
				TooltipText = OStrings.Streams_ActionMarkReadUnread
			};
			AddChildControl(_unreadImage);

			_titleLabel = new LightLabel(null, RenderUtils.Segoe8Bold, RenderUtils.BlackColor, false)
			{
				ShowTooltipOnTrimmedText = true
			};
			AddChildControl(_titleLabel);
		}

		#endregion

		#region Public methods

		public void SetData(JsonObject feedItem, DiskImageCache imageCache, bool isInbox)
		{
			// The item is reused for different feed entries, so hover and selection from the
			// previous entry are dropped first.
			_isHovered = _isSelected = false;

			_isInbox = isInbox;
			Tag = feedItem;
			JsonObject actor = feedItem.TryGetValue("actor");

			string productName = GetExternalObjectProductName(feedItem);
			if (!productName.IsNullOrEmpty())
			{
				_nameLabel.Text = productName;
			}
			else if (actor != null)
			{
				CommonUiUtils.LoadAvaterImage(actor["image"].TryGetString("url"), _avatarImage, imageCache);
				_nameLabel.Text = actor.TryGetString("displayName") ?? "Actor";
			}
			else
			{
				_nameLabel.Text = "Minevio";
			}

			string iconCss = GetIconCss(feedItem);
			if (!iconCss.IsNullOrEmpty())
			{
				_iconImage.ImagePart = MinevioSmallIconsImages.GetImagePart(iconCss);
				_iconImage.Visible = true;
			}
			else
			{
				_iconImage.Visible = false;
			}

			// Clear any icon left from a previous entry before deciding whether this one has an
			// external object icon.
			_externalObjectImage.ClearImage(true);
			_externalObjectImage.Visible = false;
			string externalObjectIconUrl = GetExternalObjectIconUrl(feedItem);
			if (!externalObjectIconUrl.IsNullOrEmpty())
			{
				var externalObjectIconPath = imageCache.GetImageFromCache(externalObjectIconUrl);

				if (!externalObjectIconPath.IsNullOrEmpty())
				{
					_externalObjectImage.Image = CommonUiUtils.LoadImageFromFile(externalObjectIconPath);
					_externalObjectImage.Visible = true;
					_iconImage.Visible = false;
				}
				else
				{
					// On a cache miss the icon stays hidden and the type icon is shown until the
					// download callback swaps them.
					imageCache.DownloadImageToCacheAsync(externalObjectIconUrl, OnExternalObjectIconDownloaded);
				}
			}

			DateTime publishedTime = feedItem.TryGetDateTime("published");
			_timeLabel.Text = CommonUiUtils.ToNiceDateString(publishedTime);
			_timeLabel.TooltipText = publishedTime.ToString("F");

			_titleLabel.Text = GetTitleString(feedItem);
			if (_titleLabel.Text.IsNullOrEmpty())
			{
				// An empty title is replaced by a single space, which keeps the title label on its
				// own line inside the item's height.
				_titleLabel.Text = " ";
			}

			_unreadImage.Visible = _isInbox;
			// Inbox entries take their read state from minevio.read; outside the inbox an entry
			// always counts as read. Passing false for invalidate skips PerformLayout here because
			// SetData runs before the item is laid out.
			SetReadUnread(!_isInbox || feedItem["minevio"].TryGetBoolean("read"), false);
		}

		/// <summary>
		/// Returns true only when the state actually changed. Changing the state also writes the
		/// new value back into the feed item held in Tag, so that item must have a "minevio" object.
		/// </summary>
		public bool SetReadUnread(bool read, bool invalidate)
		{
			// Nothing is restyled or written back when the state does not change. A new item
			// starts with _isRead false, so the first SetData with read true still applies the
			// read styling.
			if (_isRead != read)
			{
				_isRead = read;
				_nameLabel.Color = read ? RenderUtils.BlackColor : Color.Black;
				_titleLabel.Color = read ? RenderUtils.BlackColor : Color.Black;
				// Unread entries show a bold title; read entries show it in the regular weight.
				_titleLabel.Font = read ? RenderUtils.Segoe8 : RenderUtils.Segoe8Bold;
				_unreadImage.ImagePart = read ? StreamsImages.Read : StreamsImages.Unread;

				if (invalidate)
				{
					PerformLayout();
				}

				((JsonObject)Tag)["minevio"]["read"] = JsonObject.Create(read);
				return true;
			}

			return false;
		}

		public bool IsOnReadUnreadIcon(Point location)
		{
			// Hit testing only counts while the icon is visible, which is only for inbox items.
			return _unreadImage.Visible && _unreadImage.IsMouseInControl(location);
		}

		#endregion

		#region Rendering

		protected override void PaintBackground(Graphics g, Rectangle clipRectangle)
		{
			base.PaintBackground(g, clipRectangle);

			if (DrawLine)
			{
				// The separator is drawn one pixel above the bottom edge, inset 5 scaled pixels
				// from the left and 6 from the right.
				g.DrawLine(RenderUtils.BorderPen, LeftDeepScroll + HiDpiUtils.ScaleValue(5), BottomDeepScroll - 1,
							RightDeepScroll - HiDpiUtils.ScaleValue(6), BottomDeepScroll - 1);
			}

			// Selection takes precedence over hover, so a selected item that is hovered keeps the
			// selection fill.
			if (IsHovered && !IsSelected)
			{
				g.FillRectangle(Brushes.WhiteSmoke, LeftDeep, TopDeepScroll, Width, Height);
			}
			else if (IsSelected)
			{
				g.FillRectangle(OutlookUiUtils.SelectedBlueBrush, LeftDeep, TopDeepScroll, Width, Height);
			}
		}

		#endregion

		#region Layout

		protected override void Layout()
		{
			_unreadImage.Left = HiDpiUtils.ScaleValue(5);
			_avatarImage.Left = _unreadImage.Right + HiDpiUtils.ScaleValue(6);

			// The time label is measured first because its width is subtracted from the space left
			// for the name.
			_timeLabel.PerformLayout();

			_nameLabel.Left = _avatarImage.Right + HiDpiUtils.ScaleValue(3);
			// The name shares its row with the type icon and the time, so their widths plus a 10
			// scaled pixel gap are taken off. Math.Max keeps the width at 1 or more on a very
			// narrow item.
			_nameLabel.MaxWidth = Math.Max(1,
				Width - _nameLabel.Left - _iconImage.Width - _timeLabel.Width - HiDpiUtils.ScaleValue(10));
			_nameLabel.PerformLayout();

			_titleLabel.Left = _nameLabel.Left + 1;
			_titleLabel.MaxWidth = Math.Max(1, Width - _titleLabel.Left - HiDpiUtils.ScaleValue(2));
			_titleLabel.PerformLayout();

			// The item's height follows the two text rows. For example, a 15 pixel name and a 13
			// pixel title give 9 + 13 + 15 = 37.
			Height = 9 + _titleLabel.Height + _nameLabel.Height;

			int topMargin = 2;

			_avatarImage.Top = topMargin + 4;
			// The read/unread icon is centered vertically on the avatar.
			_unreadImage.Top = _avatarImage.Top + (_avatarImage.Height - _unreadImage.Height) / 2;
			_nameLabel.Top = topMargin;
			_iconImage.Location = new Point(_nameLabel.Right + HiDpiUtils.ScaleValue(4), _nameLabel.Top + (_nameLabel.Height - _iconImage.Height) / 2);
			// The external object icon uses the same slot as the type icon; at most one of them is
			// visible.
			_externalObjectImage.Location = _iconImage.Location;
			_timeLabel.Location = new Point(_iconImage.Right + HiDpiUtils.ScaleValue(4),
				_nameLabel.Top + (_nameLabel.Height - _timeLabel.Height) / 2);

			_titleLabel.Top = _nameLabel.Bottom + 3;
		}

		#endregion

		#region Private methods

		private static string GetIconCss(JsonObject feedItem)
		{
			string iconCss = null;
			JsonObject minevio = feedItem.TryGetValue("minevio");
			if (minevio != null)
			{
				iconCss = minevio.TryGetString("iconCss");
				// A value such as "minevio-icon-med minevio-icon-document" becomes the second token,
				// "minevio-icon-document". This assumes the class is separated by exactly one space.
				if (!iconCss.IsNullOrEmpty() && iconCss.IndexOf("minevio-icon-med ", StringComparison.OrdinalIgnoreCase) > -1)
				{
					iconCss = iconCss.Split(new[] { ' ' })[1];
				}
			}

			return iconCss;
		}

		private static string GetExternalObjectIconUrl(JsonObject feedItem)
		{
			string productIcon = null;
			JsonObject minevio = feedItem.TryGetValue("minevio");
			if (minevio != null)
			{
				productIcon = minevio.TryGetString("productIcon");
			}

			return productIcon;
		}

		private static string GetTitleString(JsonObject feedItem)
		{
			string verb = null;

			try
			{
				// ToLower throws if the item has no verb. The catch below then falls back to the
				// raw title.
				verb = feedItem.TryGetString("verb").ToLower();

				// Special case for create verb. We want to show a special message for certain object types
				if (verb == "minevio:created" && feedItem.Dictionary.ContainsKey("object"))
				{
					switch (feedItem["object"].TryGetString("objectType"))
					{
						case "minevio:document":
							verb = "minevio:write";
							break;

						case "minevio:announcement":
							verb = "minevio:create-announcement";
							break;

						case "minevio:dm":
							verb = "minevio:create-message";
							break;

						case "minevio:update":
							verb = "minevio:create-update";
							break;

						case "minevio:poll":
							verb = "minevio:create-poll";
							break;

						case "minevio:discussion":
							verb = feedItem["object"].TryGetBoolean("question") ? "minevio:asked" : "minevio:create-discussion";
							break;
					}

				}

				// A deleted item shows the deleted title no matter what its verb is.
				if (feedItem["minevio"].TryGetBoolean("deleted"))
					verb = "minevio:deleted";

				//Start with the title of the stream item
				var title = CommonUiUtils.CleanString(feedItem.TryGetString("title") ??
									feedItem["object"].TryGetString("displayName"), true);

				switch (verb)
				{
					case "minevio:write":
						return String.Format(OStrings.Streams_TitleWrote, title);

					case "minevio:asked":
						return String.Format(OStrings.Streams_TitleAsked, title);

					case "minevio:create-discussion":
						return String.Format(OStrings.Streams_TitleDiscussion, title);

					case "minevio:create-announcement":
						return String.Format(OStrings.Streams_TitleAnnouncement, title);

					case "minevio:create-message":
						return String.Format(OStrings.Streams_TitleSentMessage, title);

					case "minevio:create-update":
						return String.Format(OStrings.Streams_TitleStatusUpdate, title);

					case "minevio:create-poll":
						return String.Format(OStrings.Streams_TitlePoll, title);

					case "minevio:voted":
						return String.Format(OStrings.Streams_TitleVoted, title);

					case "minevio:notification":
						return String.Format(OStrings.Streams_TitleCollaborator, title);

					case "minevio:commented":
						return String.Format(OStrings.Streams_TitleCommented, title);

					case "minevio:created":
						return String.Format(OStrings.Streams_TitleCreated, title);

					case "minevio:correct_answer_set":
						return String.Format(OStrings.Streams_TitleMarkCorrect,
						                     feedItem["minevio"]["parentActor"].TryGetString("displayName"), title);

					case "minevio:helpful_answer_set":
						return String.Format(OStrings.Streams_TitleMarkHelpful, 
							feedItem["minevio"]["parentActor"].TryGetString("displayName"), title);

					case "minevio:mentioned":
						return String.Format(OStrings.Streams_TitleMentioned, feedItem["minevio"]["mentioned"].TryGetString("displayName"), title);

					case "minevio:modified":
						return String.Format(OStrings.Streams_TitleModified, title);

					case "minevio:outcome_set":
						return GetOutcomeTitle(feedItem, title);

					case "minevio:completed":
						return String.Format(OStrings.Streams_TitleCompleted, title);

					case "minevio:replied":
						return String.Format(OStrings.Streams_TitleReplied, title);

					case "minevio:shared":
						return String.Format(OStrings.Streams_TitleShared, title);

					case "minevio:moved":
						return String.Format(OStrings.Streams_TitleMoved, title);

					case "minevio:installed":
						return String.Format(OStrings.Streams_TitleInstalled, title);

					// This title is built from the object's display name, not from the cleaned
					// title.
					case "post":
						return String.Format(OStrings.Streams_TitleProps, feedItem["object"].TryGetString("displayName"));

					case "minevio:liked":
					case "minevio:promoted":
						return OStrings.Streams_TitleLatestAcclaim;

					case "minevio:deleted":
						return String.Format(OStrings.Streams_TitleDeleted, title);

					default:
						// Unknown verbs are logged and shown with only the cleaned title.
						_log.WarnFormat("No specific title was found, use only title [Verb: {0}] [{1}]", verb, title);

						return title;
				}
			}
			catch (Exception e)
			{
				_log.ErrorFormatEx("Failed to get stream feed title [Verb: {0}]", e, verb);
				return feedItem.TryGetString("title");
			}
		}

		private static string GetExternalObjectProductName(JsonObject feedItem)
		{
			string productName = null;
			JsonObject minevio = feedItem.TryGetValue("minevio");
			if (minevio != null)
			{
				productName = minevio.TryGetString("productName");
			}

			return productName;
		}


		/// <summary>
		/// Success and decision outcomes use the "a value" format strings, pending uses the action
		/// format, and any other outcome uses the plain "marked as" format. When the object is a
		/// comment, the parent actor's name is added. An item without outcomeTypeName is treated as
		/// pending.
		/// </summary>
		private static string GetOutcomeTitle(JsonObject feedItem, string title)
		{
			var minevio = feedItem["minevio"];
			if (minevio != null && minevio.Dictionary.ContainsKey("outcomeTypeName"))
			{
				var objectType = feedItem["object"].TryGetString("objectType");
				var outcomeType = minevio.TryGetString("outcomeTypeName");
				var isComment = !objectType.IsNullOrEmpty() && objectType.Equals("minevio:comment", StringComparison.OrdinalIgnoreCase);
				// This branch is reached only when outcomeTypeName is present.
				if (outcomeType.Equals("success", StringComparison.OrdinalIgnoreCase) ||
				    outcomeType.Equals("decision", StringComparison.OrdinalIgnoreCase))
				{
					var outcomeText = GetOutcomeText(outcomeType);
					if (isComment)
					{
						return String.Format(OStrings.Streams_TitleOutcomeSet_ActorMarkedAsAValue,
						                     minevio["parentActor"].TryGetString("displayName"), outcomeText, title);
					}
					return String.Format(OStrings.Streams_TitleOutcomeSet_MarkedAsAValue, outcomeText, title);
				}
				if (outcomeType.Equals("pending", StringComparison.OrdinalIgnoreCase))
				{
					if (isComment)
					{
						return String.Format(OStrings.Streams_TitleOutcomeSet_ActorForAction,
						                     minevio["parentActor"].TryGetString("displayName"), title);
					}
					return String.Format(OStrings.Streams_TitleOutcomeSet_ForAction, title);
				}
				var outcomeAsString = GetOutcomeText(outcomeType);
				if (isComment)
				{
					return String.Format(OStrings.Streams_TitleOutcomeSet_ActorMarkedAsValue,
											minevio["parentActor"].TryGetString("displayName"), outcomeAsString, title);
				}
				return String.Format(OStrings.Streams_TitleOutcomeSet_MarkedAsValue, outcomeAsString, title);
			}
			return String.Format(OStrings.Streams_TitleOutcomeSet_ForAction, title);
		}

		private static string GetOutcomeText(string outcomeType)
		{
			// A null outcome type becomes empty text instead of throwing.
			outcomeType = outcomeType ?? string.Empty;
			var str = outcomeType;
			switch (outcomeType.ToLower())
			{
				case "decision":
					str = SolvaTra.Common.Strings.GStrings.Outcomes_Decision;
					break;
				case "success":
					str = SolvaTra.Common.Strings.GStrings.Outcomes_Success;
					break;
				case "finalized":
					str = SolvaTra.Common.Strings.GStrings.Outcomes_Final;
					break;
				case "helpful":
					str = SolvaTra.Common.Strings.GStrings.Outcomes_Helpful;
					break;
				case "resolved":
					str = SolvaTra.Common.Strings.GStrings.Outcomes_Resolved;
					break;
				case "outdated":
					str = SolvaTra.Common.Strings.GStrings.Outcomes_Outdated;
					break;
				case "official":
					str = SolvaTra.Common.Strings.GStrings.Outcomes_Official;
					break;
			}

			// An unknown outcome type falls through unchanged and is returned in lower case, like
			// the mapped ones.
			return str.ToLower();
		}

		private void OnExternalObjectIconDownloaded(string path, Exception exception, bool canceled)
		{
			// A failed or canceled download leaves the type icon showing.
			if (exception == null && !canceled)
			{
				_externalObjectImage.Visible = true;
				_externalObjectImage.Image = CommonUiUtils.LoadImageFromFile(path);
				_iconImage.Visible = false;
				// The layout is invalidated because the icon appears after SetData has already
				// finished.
				InvalidateLayout();
			}
		}
		#endregion
	}
}
