namespace SolvaTra.Common.Objects.Social
{
    /// <summary>
    /// How a profile came to be linked to a person.
    /// </summary>
    public enum SocialConnectionSource
    {
        Search,
        Manually,
        LinkedManually,
        MergeLink,
        NDCBind,
        NotExisting,
        ForceReset,
        LinkedInFriend,
        LinkedInConnection,
        LinkedInFriendsOfFriends,
        LinkedInNameAndCompanySearch,
        WindowsLiveNameAndCompanySearch,
        LinkedInNameSearch,
        WindowsLiveProfileId,
        LinkedInEmailAddressSearch,
        ThisIsUs,
        YourChoice
    }
}
