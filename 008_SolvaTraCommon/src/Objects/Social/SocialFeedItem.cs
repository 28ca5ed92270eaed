using System;

namespace SolvaTra.Common.Objects.Social
{
    /// <summary>
    /// One post in a profile's feed.
    /// </summary>
    public class SocialFeedItem
    {
        public SocialFeedItem(string id, string text, DateTime time)
        {
            Id = id;
            Text = text;
            Time = time;
        }

        public string Id { get; private set; }

        public string Text { get; private set; }

        public DateTime Time { get; private set; }

        /// <summary>
        /// The address the item opens, or null.
        /// </summary>
        public string Link { get; set; }
    }
}
