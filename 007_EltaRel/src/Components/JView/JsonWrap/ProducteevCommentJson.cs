/*
 * Wraps a Producteev note as a JView comment. It exposes the id, the creation time, the author,
 * the HTML body and the attachments. Replying to and liking these comments are always disabled.
 */
using System;
using System.Linq;
using System.Net;
using SolvaTra.Common.Utilities;

namespace EltaRel.Components.JView.JsonWrap
{
    public class ProducteevCommentJson : ICommentJson
    {
        private readonly JsonObject _commentJson;

        public ProducteevCommentJson(JsonObject commentJson)
        {
            ArgChecker.AssertArgNotNull(commentJson, "commentJson");

            _commentJson = commentJson;
        }

        public JsonObject Json
        {
            get { return _commentJson; }
        }

        public string Id
        {
            get { return _commentJson.GetString("id"); }
        }

        public string CacheId { get { return Id; }}

        public DateTime CreationDate
        {
            get { return _commentJson.TryGetDateTime("created_at"); }
        }

        public IContactJson Author
        {
            // A new contact wrapper is built on each access from the creator object.
            get { return new ProducteevContactJson(_commentJson["creator"]); }
        }

        public string Body
        {
            get
            {
                // Encoding runs first so the inserted br tags are not escaped; Environment.NewLine
                // ("\r\n" on Windows) is replaced before a bare "\n", so "a\r\nb" becomes
                // "a<br/>b" and not "a\r<br/>b".
                return String.Format("<body>{0}</body>",
                                     WebUtility.HtmlEncode(_commentJson.GetString("message"))
                                               .Replace(Environment.NewLine, "<br/>")
                                               .Replace("\n", "<br/>"));
            }
        }

        public IAttachmentJson[] Attachments
        {
            get
            {
                var files = _commentJson.TryGetArray("files", false);
                // Returns null when the note has no files array.
                return files == null ? null : files.Select(item => new ProducteevAttachmentJson(item)).ToArray();
            }
        }

        /// <summary>
        /// Both the reply and like flags are fixed at true for Producteev comments.
        /// </summary>
        public bool ReplayDisabled {get { return true; }}

        public bool LikeDisabled {get { return true; }}
    }
}
