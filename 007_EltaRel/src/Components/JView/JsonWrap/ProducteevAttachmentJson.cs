/*
 * Wraps one file attached to a Producteev note, giving its icon, link and title from the JSON.
 */
using SolvaTra.Common.Objects;
using SolvaTra.Common.Utilities;

namespace EltaRel.Components.JView.JsonWrap
{
    public class ProducteevAttachmentJson : IAttachmentJson
    {
        private readonly JsonObject _jsonObject;

        public ProducteevAttachmentJson(JsonObject jsonObject)
        {
            _jsonObject = jsonObject;
        }

        /// <summary>
        /// The icon is picked from the shared extension image set by the file_extension value.
        /// </summary>
        public GalleryImagePart Icon { get { return CommonUI.GalleryImages.ExtensionsImages.GetImagePart(_jsonObject.GetString("file_extension")); } }

        public string Url { get { return _jsonObject.GetString("url"); } }

        public string Name { get { return _jsonObject.GetString("title"); } }
    }
}
