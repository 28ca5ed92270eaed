/*
 * Read-only wrapper over an item's JsonObject: author, icon and external icon URL, title and link,
 * the place it belongs to with its name, URL, type number and parent, creation date, comments as
 * ICommentJson wrappers, and share, like and StopActiviyDisabled flags.
 */
using System;
using SolvaTra.Common.Utilities;
using SolvaTra.Common.Objects;

namespace EltaRel.Components.JView.JsonWrap
{
    public interface IJViewJson
    {
        JsonObject Json { get; }
        string CacheId { get; }
        IContactJson Author { get; }
        GalleryImagePart Icon { get; }
        string ExternalObjectIconUrl { get; }
        string Title { get; }
        string Url { get; }
        string PlaceName { get; }
        string PlaceUrl { get; }
        int PlaceMinevioType { get; }

        string PlaceParent { get; }
        DateTime CreationDate { get; }
        ICommentJson[] Comments { get; }
        bool ShareDisabled { get; }
        bool LikeDisabled { get; }
        bool StopActiviyDisabled { get; }
    }
}
