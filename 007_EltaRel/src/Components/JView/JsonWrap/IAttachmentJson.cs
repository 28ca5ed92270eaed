/*
 * Read-only view of an attachment's icon image part, URL and name.
 */
using SolvaTra.Common.Objects;

namespace EltaRel.Components.JView.JsonWrap
{
    public interface IAttachmentJson
    {
        GalleryImagePart Icon { get; }
        string Url { get; }
        string Name { get; }
    }
}
