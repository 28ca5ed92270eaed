using System;

namespace SolvaTra.Common.Objects.Social
{
    /// <summary>
    /// Names one profile at one provider. An empty id (no UserId) records that a lookup found no
    /// profile; empty ids are told apart by their entity, their connection source data and the time of the lookup.
    /// </summary>
    public sealed class SocialProfileId : IEquatable<SocialProfileId>
    {
        public SocialProfileId(string providerId, string userId, bool isPublicProfile, SocialConnectionSource connectionSource, string connectionSourceData)
        {
            ProviderId = providerId;
            UserId = userId;
            IsPublicProfile = isPublicProfile;
            ConnectionSource = connectionSource;
            ConnectionSourceData = connectionSourceData;
            FetchTime = DateTime.UtcNow;
        }

        public string ProviderId { get; private set; }

        public string UserId { get; private set; }

        public bool IsPublicProfile { get; private set; }

        public SocialConnectionSource ConnectionSource { get; private set; }

        public string ConnectionSourceData { get; private set; }

        /// <summary>
        /// When the id was found (UTC).
        /// </summary>
        public DateTime FetchTime { get; set; }

        /// <summary>
        /// The person an empty id belongs to.
        /// </summary>
        public long EntityId { get; set; }

        public bool IsEmpty
        {
            get { return string.IsNullOrEmpty(UserId); }
        }

        public static SocialProfileId GetEmpty(string providerId, SocialConnectionSource connectionSource, string connectionSourceData)
        {
            return new SocialProfileId(providerId, null, false, connectionSource, connectionSourceData);
        }

        public bool Equals(SocialProfileId other)
        {
            if (other == null || ProviderId != other.ProviderId || IsEmpty != other.IsEmpty)
            {
                return false;
            }

            if (IsEmpty)
            {
                return EntityId == other.EntityId && ConnectionSourceData == other.ConnectionSourceData && FetchTime == other.FetchTime;
            }

            return UserId == other.UserId;
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as SocialProfileId);
        }

        public override int GetHashCode()
        {
            return (ProviderId ?? string.Empty).GetHashCode() ^ (IsEmpty ? EntityId.GetHashCode() : UserId.GetHashCode());
        }

        public override string ToString()
        {
            return IsEmpty ? string.Format("{0}:<none>", ProviderId) : string.Format("{0}:{1}", ProviderId, UserId);
        }
    }
}
