/*
 * Holds one entity's display details (name, avatar link, title, company, phone number and social
 * profiles), all set once by the constructor and only readable afterwards.
 */
using System;

using SolvaTra.Common.Objects.Social;


namespace SolvaTra.Outlook.Common.Social
{
    public sealed class EntitySummary
    {
        public string DisplayName { get; private set; }
        public Uri AvatarUri { get; private set; }
        public string Title { get; private set; }
        public string Company { get; private set; }
        public string PhoneNumber { get; private set; }
        /// <summary>
        /// The constructor stores the caller's array itself, not a copy, so anyone holding that
        /// array can still change its elements later.
        /// </summary>
        public SocialProfile[] Profiles { get; private set; }
        
        public EntitySummary(

            string displayName, Uri avatarUri, string title, string company, string phoneNumber, 
            SocialProfile[] profiles)
        {
            PhoneNumber = phoneNumber;
            Title = title;
            Company = company;
            AvatarUri = avatarUri;
            DisplayName = displayName;
            Profiles = profiles;
        }
    }
}
