using System;

namespace SolvaTra.Common.Objects.Social
{
    /// <summary>
    /// The latest status message of a profile.
    /// </summary>
    public sealed class SocialStatus
    {
        public SocialStatus(SocialProfileId id, string text, DateTime time)
        {
            Id = id;
            Text = text;
            Time = time;
        }

        public SocialProfileId Id { get; private set; }

        public string Text { get; private set; }

        public DateTime Time { get; private set; }

        /// <summary>
        /// The network the status was posted on.
        /// </summary>
        public string ProviderName { get; set; }

        public Uri StatusUri { get; set; }
    }
}
