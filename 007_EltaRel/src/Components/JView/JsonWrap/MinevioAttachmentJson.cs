/*
 * Exposes one attachment entry from a jView item's JSON as an IAttachmentJson, reading url and
 * name straight from the wrapped object on every access.
 */
using CommonUI;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;

namespace EltaRel.Components.JView.JsonWrap
{
    internal class MinevioAttachmentJson : IAttachmentJson
    {
        private readonly JsonObject _jsonObject;

        public MinevioAttachmentJson(JsonObject jsonObject)
        {
            _jsonObject = jsonObject;
        }

        #region IAttachmentJson Members

        public GalleryImagePart Icon
        {
            // The icon comes from the small Minevio gallery images, keyed by the last substring of
            // the previewCssClass value.
            get { return CommonUI.GalleryImages.MinevioSmallIconsImages.GetImagePart(_jsonObject.GetString("previewCssClass").GetLastSubString()); }
        }

        public string Url
        {
            get { return _jsonObject.GetString("url"); }
        }

        public string Name
        {
            get { return _jsonObject.GetString("name"); }
        }

        #endregion
    }
}
