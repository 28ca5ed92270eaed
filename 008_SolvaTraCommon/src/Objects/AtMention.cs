using System;
using System.Net;

namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// A person or place mentioned with "@" in a post.
    /// </summary>
    public class AtMention
    {
        public AtMention(MinevioObjectId id, string name)
        {
            Id = id;
            Name = name;
        }

        public MinevioObjectId Id { get; private set; }

        public string Name { get; private set; }

        /// <summary>
        /// The mention as the service takes it in a post body.
        /// </summary>
        public string Html
        {
            get { return string.Format("<a class=\"mention\" data-type=\"{0}\" data-id=\"{1}\">@{2}</a>", Id.Type, Id.Id, WebUtility.HtmlEncode(Name)); }
        }

        /// <summary>
        /// The address of the mentioned person's or place's page at the service.
        /// </summary>
        public string GetLink(Uri serverUri)
        {
            return GetLink(serverUri == null ? null : serverUri.AbsoluteUri);
        }

        public string GetLink(string serverUri)
        {
            return string.Format("{0}/{1}/{2}", (serverUri ?? string.Empty).TrimEnd('/'), Id.Type == MinevioObjectTypes.PERSON ? "people" : "places", Id.Id);
        }
    }
}
