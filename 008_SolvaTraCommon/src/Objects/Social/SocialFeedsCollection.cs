using System;

namespace SolvaTra.Common.Objects.Social
{
    /// <summary>
    /// The feed of one profile as fetched at FetchTime (UTC).
    /// </summary>
    public sealed class SocialFeedsCollection
    {
        public SocialFeedsCollection(SocialProfileId profileId, SocialFeedItem[] feeds)
        {
            ProfileId = profileId;
            Feeds = feeds;
            FetchTime = DateTime.UtcNow;
        }

        public SocialProfileId ProfileId { get; private set; }

        public SocialFeedItem[] Feeds { get; private set; }

        public DateTime FetchTime { get; set; }
    }
}
