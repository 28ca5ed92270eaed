/*
 * Wraps one comment object of a jView item as an ICommentJson, reading each field from the comment
 * JSON on every access. The parent item JSON is kept beside it because the comment carries only a
 * userId, so the author's user record is looked up in the item. Attachments are wrapped one by one
 * as MinevioAttachmentJson.
 */
using System;
using System.Linq;
using SolvaTra.Common.Utilities;
using EltaRel.UI.JView;

namespace EltaRel.Components.JView.JsonWrap
{
    /// <summary>
    /// jView comment wrapper json
    /// </summary>
    public class MinevioCommentJson : ICommentJson
    {
        private readonly JsonObject _jViewItem;
        private readonly JsonObject _commentJson;

        public MinevioCommentJson(JsonObject jViewItem, JsonObject commentJson)
        {
            // Only the comment is required to be non-null; the item JSON is not checked here.
            ArgChecker.AssertArgNotNull(commentJson, "commentJson");
            _jViewItem = jViewItem;
            _commentJson = commentJson;
        }

        #region ICommentJson

        public JsonObject Json
        {
            get { return _commentJson; }
        }

        public string Id
        {
            get { return _commentJson.GetString("id"); }
        }

        public string CacheId
        {
            get
            {
                var typeId = _commentJson.TryGetInteger("typeId");
                var id = _commentJson.TryGetLong("id");
                // Both parts must be positive, or the cache id is null; for example, id 42 and
                // typeId 5 give "42;5", while a typeId of 0 gives null.
                if (typeId <= 0 || id <= 0)
                {
                    return null;
                }
                return string.Format("{0};{1}", id, typeId);
            }
        }

        public DateTime CreationDate
        {
            // createDate is read as milliseconds since the Unix epoch and defaults to 0 when
            // absent.
            get { return CommonUtils.FromUnixTimestampMilliSeconds(_commentJson.TryGetLong("createDate", 0)); }
        }

        public IContactJson Author
        {
            get
            {
                var userId = _commentJson.TryGetString("userId", false);
                var user = JViewUtils.TryGetUserById(_jViewItem, userId);
                // When no matching user is found in the item, Author is null rather than an empty
                // contact.
                if (user == null)
                {
                    return null;
                }

                return new MinevioContactJson(user);
            }
        }

        public string Body
        {
            get { return _commentJson.GetString("body"); }
        }

        public IAttachmentJson[] Attachments
        {
            get
            {
                var attachments = _commentJson.TryGetArray("attachments", false);
                var converted = attachments != null ? attachments.Select(item => new MinevioAttachmentJson(item)).ToArray() : null;
                return converted;
            }
        }

        public bool ReplayDisabled
        {
            get { return _commentJson.TryGetBoolean("commentNotAllowed", false); }
        }

        public bool LikeDisabled
        {
            get { return _commentJson.TryGetBoolean("likeDisabled", false); }
        }

        #endregion
    }
}
