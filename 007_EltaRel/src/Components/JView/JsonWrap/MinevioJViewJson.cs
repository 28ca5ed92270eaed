/*
 * Reads a Minevio activity item from its JSON and exposes the title, links, author, container
 * place, date, comments and action flags that the JView shows. Each property reads the wrapped
 * object on every access, and nothing is cached. Optional parts such as the author, the container
 * and the comments come back as null or 0 when they are absent. Comments are wrapped together with
 * this item's JSON.
 */
using System;
using System.Linq;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using EltaRel.UI;
using EltaRel.UI.JView;

namespace EltaRel.Components.JView.JsonWrap
{
    public sealed class MinevioJViewJson : IJViewJson
    {
        private readonly JsonObject _jViewItem;

        public MinevioJViewJson(JsonObject jViewItem)
        {
            ArgChecker.AssertArgNotNull(jViewItem, "jViewItem");

            _jViewItem = jViewItem;
        }

        public JsonObject Json { get { return _jViewItem; } }

        public string CacheId
        {
            get
            {
                // Built from the JSON id and typeId in the same "id;type" format as
                // MinevioJViewItem.CacheId, so id 42 and typeId 3 give "42;3" on both sides.
                return String.Format("{0};{1}",
                                     _jViewItem.TryGetLong("id"),
                                     _jViewItem.TryGetInteger("typeId"));
            }
        }

        public IContactJson Author
        {
            get
            {
                // The author is found by the item's userId through JViewUtils, searching this
                // item's JSON; if there is no match the result is null, not an empty contact.
                var author = JViewUtils.TryGetUserById(_jViewItem, _jViewItem.TryGetString("userId", false));
                return author == null ? null : new MinevioContactJson(author);
            }
        }

        /// <summary>
        /// The icon key is taken from the last part of previewCssClass.
        /// </summary>
        public GalleryImagePart Icon { get { return MinevioBigIconsImages.GetImagePart(CommonUtils.GetLastSubString(_jViewItem.TryGetString("previewCssClass", false))); } }

        public string ExternalObjectIconUrl { get { return _jViewItem.TryGetString("providerIconUrl", false); } }

        public string Title { get { return _jViewItem.GetString("title"); } }

        public string Url { get { return _jViewItem.GetString("referenceUrl"); } }

        public string PlaceName
        {
            get
            {
                // The item may have no container, in which case the place name is null.
                var container = _jViewItem.TryGetValue("container");
                return container == null ? null : container.TryGetString("name", false);
            }
        }

        public string PlaceUrl
        {
            get
            {
                var container = _jViewItem.TryGetValue("container");
                return container == null ? null : container.TryGetString("url", false);
            }
        }

        public int PlaceMinevioType
        {
            get
            {
                var container = _jViewItem.TryGetValue("container");
                // When there is no container, or it has no typeId, the place type is 0.
                return container == null ? 0 : container.TryGetInteger("typeId", 0);
            }
        }

        /// <summary>
        /// Unlike the other place fields, this one comes from the item itself, not from the
        /// container.
        /// </summary>
        public string PlaceParent { get { return _jViewItem.GetString("providerName"); } }

        /// <summary>
        /// createDate holds milliseconds since the Unix epoch.
        /// </summary>
        public DateTime CreationDate { get { return CommonUtils.FromUnixTimestampMilliSeconds(_jViewItem.TryGetLong("createDate")); } }

        public ICommentJson[] Comments { 
            get
            {
                JsonObject[] cmts = _jViewItem.TryGetArray("comments", false);
                // Each comment is given both its own JSON and the parent item's JSON; if there is
                // no comments array, the result is null rather than an empty array.
                return cmts == null ? null : cmts.Select(item => new MinevioCommentJson(_jViewItem, item)).ToArray();
            } 
        }

        public bool ShareDisabled { get { return _jViewItem.TryGetBoolean("shareNotAllowed", false); } }

        public bool LikeDisabled { get { return _jViewItem.TryGetBoolean("likeDisabled", false); } }

        public bool StopActiviyDisabled { get { return _jViewItem.TryGetBoolean("stopActivityNotAllowed", false); } }
    }
}
