/*
 * Read-only wrapper over a comment's JsonObject exposing ids, creation date, author, body,
 * attachment wrappers, and the ReplayDisabled and LikeDisabled flags.
 */
using System;
using SolvaTra.Common.Utilities;

namespace EltaRel.Components.JView.JsonWrap
{
    public interface ICommentJson
    {
        JsonObject Json { get; }

        string Id
        {
            get;
        }
        string CacheId
        {
            get;
        }

        DateTime CreationDate { get; }
        IContactJson Author { get; }
        string Body { get; }
        IAttachmentJson[] Attachments { get; }

        bool ReplayDisabled { get; }
        bool LikeDisabled { get; }
    }
}
