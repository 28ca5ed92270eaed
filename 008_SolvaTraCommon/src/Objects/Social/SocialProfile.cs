using System;

namespace SolvaTra.Common.Objects.Social
{
    /// <summary>
    /// What a provider knows about one person.
    /// </summary>
    public sealed class SocialProfile
    {
        public SocialProfile(SocialProfileId id, string displayName)
        {
            Id = id;
            DisplayName = displayName;
            FetchTime = DateTime.UtcNow;
        }

        public SocialProfileId Id { get; private set; }

        public string DisplayName { get; private set; }

        public Uri AvatarUri { get; set; }

        /// <summary>
        /// The address of the profile's page at its network.
        /// </summary>
        public Uri ProfileUri { get; set; }

        public string Title { get; set; }

        public string Company { get; set; }

        public string PhoneNumber { get; set; }

        public string Department { get; set; }

        public string Summary { get; set; }

        public string Education { get; set; }

        public WorkDetails[] Experience { get; set; }

        public SocialStatus Status { get; set; }

        /// <summary>
        /// When the provider returned the profile (UTC).
        /// </summary>
        public DateTime FetchTime { get; set; }

        public override string ToString()
        {
            return string.Format("{0} ({1})", DisplayName, Id);
        }
    }
}
