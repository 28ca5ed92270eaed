/*
 * Static helpers for a view over one JSON item. Readers pull users, comments, conversation users
 * and helpful or correct answer markers out of a JsonObject. The like toggle and the users-liked
 * dropdown call IJViewActions asynchronously, then write results back into the same JsonObject and
 * labels from the callback. The rest shows message popups, paints a speech-bubble comment box and
 * resolves relative links against the item's "ServerUri". The pen and brush properties share one
 * palette, and every access asks RenderUtils for the object rather than reading a stored field.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using SolvaTra.Common.Utilities;
using CommonUI;
using CommonUI.Misc;
using CommonUI.LightUi;
using SolvaTra.Common.Strings;
using SolvaTra.Common.Objects;
using Action = System.Action;
using EltaRel.Components.JView.JsonWrap;

namespace EltaRel.UI.JView
{
    public static class JViewUtils
    {
        public static readonly Color YellowColor = Color.FromArgb(0xCF, 0x97, 0x31);
        public static readonly Color GreenColor = Color.FromArgb(0x47, 0xAA, 0x1C);
        public static readonly Color OrangeColor = Color.FromArgb(0xE6, 0x75, 0x08);
        public static readonly Color DarRedColor = Color.FromArgb(0x8D, 0x07, 0x6F);

        public static Pen IndentPen { get { return RenderUtils.GetPen(Color.FromArgb(0xD4, 0xD4, 0xD4)); } }
        public static Pen BluePen { get { return RenderUtils.GetPen(Color.FromArgb(0x29, 0x89, 0xC5)); } }
        public static Pen LightBluePen { get { return RenderUtils.GetPen(Color.FromArgb(0xA6, 0xD0, 0xE8)); } }
        public static Pen YellowPen { get { return RenderUtils.GetPen(YellowColor); } }
        public static Pen GreenPen { get { return RenderUtils.GetPen(GreenColor); } }
        public static Pen WarnBorder { get { return RenderUtils.GetPen(Color.FromArgb(0x96, 0xC2, 0xEE)); } }
        public static Pen ErrorBorder { get { return RenderUtils.GetPen(Color.FromArgb(0xEC, 0xC6, 0x7D)); } }
        public static Brush BlueBrush { get { return RenderUtils.GetBrush(Color.FromArgb(0x8D, 0xBE, 0xDF)); } }
        public static Brush YellowBrush { get { return RenderUtils.GetBrush(Color.FromArgb(0xF6, 0xD0, 0x8B)); } }
        public static Brush GreenBrush { get { return RenderUtils.GetBrush(Color.FromArgb(0x7A, 0xDD, 0x79)); } }
        public static Brush LightBackground { get { return RenderUtils.GetBrush(Color.FromArgb(0xFD, 0xFD, 0xFD)); } }
        public static Brush WarnBackground { get { return RenderUtils.GetBrush(Color.FromArgb(0xE5, 0xEE, 0xF7)); } }
        public static Brush ErrorBackground { get { return RenderUtils.GetBrush(Color.FromArgb(0xF7, 0xF2, 0xD9)); } }
        public static Brush JViewBackground { get { return RenderUtils.GetBrush(Color.FromArgb(0xF9, 0xF9, 0xF9)); } }

        /// <summary>
        /// Unlike TryGetUserById, this does not check the id first. Whatever the "users" lookup
        /// yields goes straight to GetUserDisplayName, whose not-null assertion then applies to it.
        /// </summary>
        public static string GetUserDisplayNameById(JsonObject jViewItem, string id)
        {
            ArgChecker.AssertArgNotNull(jViewItem, "jViewItem");
            return GetUserDisplayName(jViewItem["users"].TryGetValue(id));
        }

        /// <summary>
        /// A null or empty id returns null without touching "users"; otherwise the result is
        /// whatever the "users" lookup yields for that key.
        /// </summary>
        public static JsonObject TryGetUserById(JsonObject jViewItem, string id)
        {
            ArgChecker.AssertArgNotNull(jViewItem, "jViewItem");
            if (id.IsNullOrEmpty())
                return null;
            return jViewItem["users"].TryGetValue(id);
        }

        /// <summary>
        /// A linear scan of the "comments" array that returns the first match. An id of zero or
        /// below returns null without scanning, and a comment without an "id" reads as 0, so it can
        /// never match. There is no null check on jViewItem, unlike the neighbouring helpers.
        /// </summary>
        public static JsonObject GetCommentById(JsonObject jViewItem, long id)
        {
            if (id > 0)
            {
                var comments = jViewItem.TryGetArray("comments", false);
                if (comments != null)
                {
                    foreach (var comment in comments)
                    {
                        if (comment.TryGetLong("id", 0) == id)
                            return comment;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Chains GetCommentById and TryGetUserById and returns null if either step finds nothing.
        /// An empty "userId" on the comment also ends in null through TryGetUserById's id check.
        /// </summary>
        public static string GetCommentUser(JsonObject jViewItem, long id)
        {
            var comment = GetCommentById(jViewItem, id);
            if (comment != null)
            {
                var user = TryGetUserById(jViewItem, comment.TryGetString("userId", false));
                if (user != null)
                    return GetUserDisplayName(user);
            }
            return null;
        }

        /// <summary>
        /// Keeps only entries whose Long value is positive, so [5, 0, -1, 7] becomes [5, 7]. AsSafe
        /// wraps the array lookup, which may come back empty-handed when "conversationUsers" is
        /// absent.
        /// </summary>
        public static JsonObject[] GetConversationBetweenArray(this JsonObject jViewItem)
        {
            var conversationUsers = CommonExtensions.AsSafe(jViewItem.TryGetArray("conversationUsers", false));
            var validUsers = conversationUsers.Where(json => json.Long > 0);
            return validUsers.ToArray();
        }

        /// <summary>
        /// "displayName" wins whenever its lookup returns non-null, even if the string is empty;
        /// only a null falls back to "userName".
        /// </summary>
        private static string GetUserDisplayName(JsonObject userData)
        {
            ArgChecker.AssertArgNotNull(userData, "userData");
            return userData.TryGetString("displayName", false) ?? userData.TryGetString("userName", true);
        }

        /// <summary>
        /// Uses the same displayName-then-userName fallback as GetUserDisplayName, paired with the
        /// "emailAddress" value.
        /// </summary>
        public static Contact GetContact(JsonObject userData)
        {
            ArgChecker.AssertArgNotNull(userData, "userData");
            return new Contact(userData.TryGetString("emailAddress", false), userData.TryGetString("displayName", false) ?? userData.TryGetString("userName", true));
        }

        /// <summary>
        /// True only when the comment's positive id appears in the item's "helpfulAnswerIds". For
        /// example, ids [12, 40] and comment id 40 give true. A comment without an id reads as 0
        /// and gives false, as does a missing or empty array.
        /// </summary>
        public static bool IsHelpfulAnswer(JsonObject jViewItem, JsonObject jViewComment)
        {
            ArgChecker.AssertArgNotNull(jViewItem, "jViewItem");
            ArgChecker.AssertArgNotNull(jViewComment, "jViewComment");
            var helpfulAnswerIds = jViewItem.TryGetArray("helpfulAnswerIds", false);
            if (!helpfulAnswerIds.IsNullOrEmpty())
            {
                long id = jViewComment.TryGetLong("id", 0);
                if (id > 0)
                {
                    foreach (var helpfulAnswerId in helpfulAnswerIds)
                    {
                        if (id == helpfulAnswerId.Long)
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Both the item's single "correctAnswerId" and the comment's "id" default to 0 when
        /// absent, so a match needs both to be positive and equal.
        /// </summary>
        public static bool IsCorrectAnswer(JsonObject jViewItem, JsonObject jViewComment)
        {
            ArgChecker.AssertArgNotNull(jViewItem, "jViewItem");
            ArgChecker.AssertArgNotNull(jViewComment, "jViewComment");
            var correctAnswerId = jViewItem.TryGetLong("correctAnswerId", 0);
            if (correctAnswerId > 0)
            {
                long id = jViewComment.TryGetLong("id", 0);
                if (id > 0 && id == correctAnswerId)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Toggles the current user's like. Both like controls are disabled before the call so they
        /// can't be clicked again until the callback re-enables them. In the callback, true flips
        /// "userLike", adjusts "likeCount" and relayouts. False shows an error popup for a duration
        /// of 15000. Null re-enables the controls and repaints, with no data change and no message.
        /// </summary>
        public static void ExecuteLikeCallAsync(LightContainer container, JsonObject jViewItem, IJViewActions jViewActions, LightComponent likeImage, LightLabel likeLabel, LightLabel likeCountLabel)
        {
            var userLike = jViewItem.TryGetBoolean("userLike", false);
            likeLabel.Enabled = likeImage.Enabled = false;
            container.GetParentControl().Cursor = Cursors.Default;
            container.InvalidateUi();
            jViewActions.LikeItem(jViewItem, !userLike, success =>
            {
                likeLabel.Enabled = likeImage.Enabled = true;
                if (success ?? false)
                {
                    jViewItem["userLike"] = JsonObject.Create(!userLike);
                    // Uses userLike captured before the call, not a fresh read. A liked item with
                    // count 3 becomes unliked with 2, and an unliked item with 3 becomes liked
                    // with 4.
                    jViewItem["likeCount"] = JsonObject.Create(jViewItem.TryGetInteger("likeCount") + (userLike ? -1 : 1));
                    UpdateLikeButtons(jViewItem, likeLabel, likeCountLabel);
                    container.InvalidateLayout();
                }
                else if (success != null)
                {
                    ShowMessagePopup(container.GetParentControl(), GStrings.Like_Error, 15000, MessageLevel.Error);
                }
                container.InvalidateUi();
            });
        }

        /// <summary>
        /// Keeps the label's size family. A label currently on either Segoe8 or Segoe8Bold stays in
        /// the Segoe8 set; any other font switches to the Segoe9 set. Bold marks a liked state.
        /// </summary>
        public static void UpdateLikeButtons(JsonObject jViewItem, LightLabel likeLabel, LightLabel likeCountLabel)
        {
            var like = jViewItem.TryGetBoolean("userLike", false);
            likeLabel.Text = like ? GStrings.Liked : GStrings.Like;
            if (likeLabel.Font == RenderUtils.Segoe8Bold || likeLabel.Font == RenderUtils.Segoe8)
            {
                likeLabel.Font = like ? RenderUtils.Segoe8Bold : RenderUtils.Segoe8;
                likeLabel.HoverFont = like ? RenderUtils.Segoe8BoldUnderline : RenderUtils.Segoe8Underline;
            }
            else
            {
                likeLabel.Font = like ? RenderUtils.Segoe9Bold : RenderUtils.Segoe9;
                likeLabel.HoverFont = like ? RenderUtils.Segoe9BoldUnderline : RenderUtils.Segoe9Underline;
            }

            var likeCount = jViewItem.TryGetInteger("likeCount");
            likeCountLabel.Text = string.Format("({0})", likeCount);
            // With zero likes the count label stops handling the mouse, so there is no list to
            // open.
            likeCountLabel.HandleMouse = likeCount > 0;
        }

        /// <summary>
        /// The popup opens at once showing the loading text, and its options are filled only when
        /// GetLikeContacts calls back. A null result replaces the text with the failure message
        /// instead. Each contact is wrapped in MinevioContactJson and then DisplayContact, and
        /// picking one passes its Contact to SelectContact.
        /// </summary>
        public static void ShowUsersLikedDropdown(JsonObject jViewItem, IJViewActions jViewActions, Control parent, int left,
            int top)
        {
            var popup = new PopupListLargeDropDown<DisplayContact>((i, contact) => jViewActions.SelectContact(contact.Contact));
            popup.ShowMessage(GStrings.G_Loading);
            popup.ShowPopup(parent, left, top);

            jViewActions.GetLikeContacts(jViewItem, contacts =>
            {
                if(contacts != null)
                    popup.SetOptions(contacts.Select(o => new DisplayContact(new MinevioContactJson(o))).ToList());
                else
                    popup.ShowMessage(GStrings.G_FailedDataFromServer);
            });
        }

        /// <summary>
        /// The back colour follows the level: Error gives light red, Warn gives light yellow, and
        /// any other level gives light green. Margin and padding go through ScaleValue.
        /// </summary>
        public static void ShowMessagePopup(Control control, string message, int duration, MessageLevel level)
        {
            var popUpMessageForm =
                new PopupMessageForm(message, duration)
                    {
                        Font = RenderUtils.Segoe11,
                        ForeColor = RenderUtils.BlackColor,
                        BackColor = level == MessageLevel.Error ? RenderUtils.LightRedColor : (level == MessageLevel.Warn ? RenderUtils.LightYellowColor : RenderUtils.LightGreenColor),
                        Alignment = ContentAlignment.BottomCenter,
                        Margin = new Padding(30, 0, 40, 30).ScaleValue(),
                        Padding = new Padding(5).ScaleValue()
                    };
            popUpMessageForm.ShowPopup(control, 0, 0);
        }

        /// <summary>
        /// The first pass always paints a white bubble with its outline. An optional brush then
        /// refills the interior and tail without redrawing the outline, so tinted boxes keep the
        /// same border.
        /// </summary>
        public static void PaintCommentBox(Graphics g, int left, int top, int width, int height, Brush brush = null)
        {
            PaintCommentBoxImp(g, left, top, width, height, Brushes.White, true);
            if (brush != null)
                PaintCommentBoxImp(g, left, top, width, height, brush, false);
        }

        /// <summary>
        /// A uri starting with "http" (which covers "https") is parsed on its own as absolute.
        /// Anything else is combined with the item's "ServerUri" after leading slashes are removed,
        /// following normal Uri base rules: without a trailing slash on the base, its last segment
        /// is replaced. A missing "ServerUri" returns false and leaves absoluteUri null.
        /// </summary>
        public static bool TryGetAbsoluteUri(JsonObject jViewData, string uri, out Uri absoluteUri)
        {
            absoluteUri = null;
            if (uri.StartsWith("http"))
                return Uri.TryCreate(uri, UriKind.Absolute, out absoluteUri);

            var serverUri = jViewData.TryGetString("ServerUri", false);
            return serverUri != null && Uri.TryCreate(new Uri(serverUri), uri.TrimStart('/'), out absoluteUri);
        }

        /// <summary>
        /// Draws a rectangular body whose outline stops 5 pixels above height, plus a triangular
        /// tail reaching 10 pixels left of left between top+8 and top+22. The tail is filled after
        /// the rectangle border, so its fill up to left+1 covers the left border where the tail
        /// meets the body. Only the tail's two outer edges are then stroked.
        /// </summary>
        private static void PaintCommentBoxImp(Graphics g, int left, int top, int width, int height, Brush brush, bool paintBorders)
        {
            g.FillRectangle(brush, left + 1, top + 1, width - 1, height - 6);
            if (paintBorders)
                g.DrawRectangle(RenderUtils.BorderPen, left, top, width, height - 5);

            var path = new System.Drawing.Drawing2D.GraphicsPath();
            path.AddLine(left + 1, top + 9, left - 10, top + 8);
            path.AddLine(left - 9, top + 9, left + 1, top + 22);
            path.CloseFigure();
            g.FillPath(brush, path);
            if (paintBorders)
            {
                g.DrawLine(RenderUtils.BorderPen, left, top + 8, left - 10, top + 8);
                g.DrawLine(RenderUtils.BorderPen, left - 10, top + 8, left, top + 22);
            }
        }
    }
}
