using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SolvaTra.Common.Config;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Context;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Objects.SearchResults;
using SolvaTra.Common.Objects.Social;
using SolvaTra.Common.Utilities;

namespace SolvaTra.Outlook.Common.Social
{
    /// <summary>
    /// Data context for the <see cref="SocialBar" />.
    /// </summary>
    public class SocialBarDataContext
    {
        /// <summary>
        /// The logger.
        /// </summary>
        private static readonly ILog ccLogger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        #region Contact Information / Events

        /// <summary>
        /// Locker.
        /// </summary>
        private readonly Object locker;

        /// <summary>
        /// The avatar file names by profile id.
        /// </summary>
        private readonly Dictionary<SocialProfileId, string> avatarUrlsById;

        /// <summary>
        /// The additional avatar file names by profile id.
        /// </summary>
        private readonly Dictionary<SocialProfileId, string> additionalAvatarUrlsById;

        /// <summary>
        /// The id of the profile whose avatar is shown.
        /// </summary>
        private SocialProfileId primarySocialProfileId;

        /// <summary>
        /// The searching state by provider id.
        /// </summary>
        private readonly Dictionary<string, bool> finishedSearchingByProviderId;

        /// <summary>
        /// The profile ids by provider id.
        /// </summary>
        private readonly Dictionary<string, SocialProfileId> profileIdByProviderId;

        /// <summary>
        /// The profiles found for the contact.
        /// </summary>
        private readonly Dictionary<SocialProfileId, SocialProfile> profilesForContact;

        /// <summary>
        /// The public feeds by provider id.
        /// </summary>
        private readonly Dictionary<string, SocialFeedItem[]> globalUpdatesByProviderId;

        /// <summary>
        /// The minevio feeds by provider id.
        /// </summary>
        private readonly Dictionary<string, SocialFeedItem[]> feedsByProviderId;

        /// <summary>
        /// The latest status.
        /// </summary>
        private SocialStatus latestStatus;

        /// <summary>
        /// Initializes a new instance of the <see cref="SocialBarDataContext"/> class.
        /// </summary>
        /// <param name="explorerId">The explorer window handle.</param>
        internal SocialBarDataContext(IntPtr explorerId)
        {
            this.explorerId = explorerId;
            this.Participants = new List<Contact>();
            this.MinevioFeeds = new List<SocialFeedItem>();
            this.EmailFeeds = new List<SearchResultItem>();
            this.PublicFeeds = new List<SocialFeedItem>();
            this.locker = new Object();
            this.avatarUrlsById = new Dictionary<SocialProfileId, string>();
            this.additionalAvatarUrlsById = new Dictionary<SocialProfileId, string>();
            this.globalUpdatesByProviderId = new Dictionary<string, SocialFeedItem[]>();
            this.feedsByProviderId = new Dictionary<string, SocialFeedItem[]>();
            this.profilesForContact = new Dictionary<SocialProfileId, SocialProfile>();
            this.profileIdByProviderId = new Dictionary<string, SocialProfileId>();
            this.finishedSearchingByProviderId = new Dictionary<string, bool>();
        }

        /// <summary>
        /// Contact changed event.
        /// </summary>
        public event Action ParticipantsChanged;

        /// <summary>
        /// Avatar data changed.
        /// </summary>
        public event Action AvatarDataChanged;

        /// <summary>
        /// Social data cleaed.
        /// </summary>
        public event Action SocialDataCleared;

        /// <summary>
        /// Profiles data changed.
        /// </summary>
        public event Action ProfilesDataChanged;

        /// <summary>
        /// Providers data changed.
        /// </summary>
        public event Action ProvidersDataChanged;

        /// <summary>
        /// Minevio feed fetched event.
        /// </summary>
        public event Action MinevioFeedsFound;

        /// <summary>
        /// Outlook feed fetched event.
        /// </summary>
        public event Action OutlookFeedsFound;

        /// <summary>
        /// Public feed fetched event.
        /// </summary>
        public event Action PublicFeedsFound;

        /// <summary>
        /// The explorer window handle.
        /// </summary>
        private readonly IntPtr explorerId;

        /// <summary>
        /// Gets the explorer id.
        /// </summary>
        public IntPtr ExplorerId
        {
            get { return this.explorerId; }
        }

        /// <summary>
        /// The selected contact.
        /// </summary>
        private Contact contact;

        /// <summary>
        /// Gets the contact.
        /// </summary>
        public Contact Contact
        {
            get { return this.contact; }
        }

        /// <summary>
        /// Gets the registered Minevio profiles.
        /// </summary>
        public IEnumerable<SocialProfile> MinevioProfiles
        {
            get
            {
                MinevioAccountSettings[] accounts = AccountsConfigManager.GetAccounts().OfType<MinevioAccountSettings>().ToArray();
                // Every non-public profile must match a configured account by UniqueId, or First
                // throws. The query is lazy, so it throws when the caller enumerates it, not here.
                IEnumerable<SocialProfile> results = this.profilesForContact.Values.Where(p => !p.Id.IsPublicProfile).OrderBy(p => accounts.First(a => p.Id.ProviderId == a.UniqueId).Priority).Select(profile => profile);
                return results;
            }
        }

        /// <summary>
        /// Gets the LinkedIn profile.
        /// </summary>
        public SocialProfile LinkinProfile
        {
            get
            {
                return this.GetProviderProfile("LinkedIn");
            }
        }

        /// <summary>
        /// Gets the Facebook profile.
        /// </summary>
        public SocialProfile FacebookProfile
        {
            get
            {
                return this.GetProviderProfile("Facebook");
            }
        }

        /// <summary>
        /// Gets the Twitter profile.
        /// </summary>
        public SocialProfile TwitterProfile
        {
            get
            {
                return this.GetProviderProfile("Twitter");
            }
        }

        /// <summary>
        /// Gets the Producteev profile.
        /// </summary>
        public SocialProfile ProducteevProfile
        {
            get
            {
                return this.GetProviderProfile("Producteev");
            }
        }

        /// <summary>
        /// Gets the contact email.
        /// </summary>
        public string ContactEmail
        {
            get
            {
                if (this.contact == null)
                    return null;

                return this.contact.Email;
            }
        }

        /// <summary>
        /// Gets the contact's display name.
        /// </summary>
        public string ContactDisplayName
        {
            get
            {
                // Display name order: the first non-empty name from a non-public profile, then the
                // LinkedIn name, then the contact's display name, then its email.
                string name = (from p in this.profilesForContact.Values where !p.Id.IsPublicProfile && !String.IsNullOrEmpty(p.DisplayName) select p.DisplayName).FirstOrDefault();

                if (name == null)
                {
                    SocialProfile linkinProfile = LinkinProfile;
                    // A non-null but empty LinkedIn name is returned as is and stops the fallback
                    // to the contact.
                    name = linkinProfile != null ? linkinProfile.DisplayName : null;

                    if (name == null && this.contact != null)
                        name = this.contact.DisplayName ?? this.contact.Email;
                }

                return name;
            }
        }

        /// <summary>
        /// Gets the contact's title.
        /// </summary>
        public string ContactTitle
        {
            get
            {
                return ResolveValueFromProfiles(contact => contact.Title);
            }
        }

        /// <summary>
        /// Gets the contact's phone.
        /// </summary>
        public string ContactPhone
        {
            get
            {
                return ResolveValueFromProfiles(contact => contact.PhoneNumber);
            }
        }

        /// <summary>
        /// Gets the contact's department.
        /// </summary>
        public string ContactDepartment
        {
            get
            {
                return ResolveValueFromProfiles(contact => contact.Department);
            }
        }

        /// <summary>
        /// Gets the contact's company.
        /// </summary>
        public string ContactCompany
        {
            get
            {
                return ResolveValueFromProfiles(contact => contact.Company);
            }
        }

        /// <summary>
        /// Gets the contact's status.
        /// </summary>
        public string ContactSummary
        {
            get
            {
                return ResolveValueFromProfiles(contact => contact.Summary);
            }
        }

        /// <summary>
        /// Gets the contact's education.
        /// </summary>
        public string ContactEducation
        {
            get
            {
                return ResolveValueFromProfiles(contact => contact.Education);
            }
        }

        /// <summary>
        /// Gets the contact status.
        /// </summary>
        public SocialStatus ContactStatus
        {
            get
            {
                return this.latestStatus;
            }
        }

        /// <summary>
        /// Gets the contact's experience.
        /// </summary>
        public WorkDetails[] ContactExperience
        {
            get
            {
                return ResolveValueFromProfiles(contact => contact.Experience);
            }
        }

        /// <summary>
        /// The index of the name that is currently selected on the social bar.
        /// </summary>
        public int SelectedNameIndex
        {
            get { return this.currentNameIndex; }
            set { this.currentNameIndex = value; }
        }

        /// <summary>
        /// The currently selected name out of the names list.
        /// </summary>
        private int currentNameIndex;

        /// <summary>
        /// The list of contacts.
        /// </summary>
        private List<Contact> _participants;

        /// <summary>
        /// Gets the participants, except the owner.
        /// </summary>
        public List<Contact> Participants
        {
            get
            {
                return this._participants;
            }
            private set
            {
                this._participants = value;
            }
        }

        /// <summary>
        /// Gets the user avatar URL.
        /// </summary>
        public string UserAvatarUrl
        {
            get
            {
                // The primary id is null until an avatar is added, and again after
                // ClearSocialData.
                if (this.primarySocialProfileId == null) return null;
                return this.avatarUrlsById.GetValue(this.primarySocialProfileId);
            }
        }

        /// <summary>
        /// Indicates whether there is at least one profile with real data.
        /// </summary>
        public bool HasProfies
        {
            get
            {
                return this.profilesForContact.Any();
            }
        }

        /// <summary>
        /// Indicates whether the social panel has any info.
        /// </summary>
        public bool HasInfo
        {
            get
            {
                SocialProfile contactDetailsProfile = this.profilesForContact.Values.FirstOrDefault(p => !p.Id.IsPublicProfile && p.Status != null);
                // A non-public profile that has a status counts as info even when every detail
                // field is empty.
                return !ContactCompany.IsNullOrEmpty() || !ContactTitle.IsNullOrEmpty() || !ContactPhone.IsNullOrEmpty() || !ContactDepartment.IsNullOrEmpty() || contactDetailsProfile != null;
            }
        }

        /// <summary>
        /// Indicates whether the profile has a biograph.
        /// </summary>
        public bool HasBio
        {
            get
            {
                return !ContactEducation.IsNullOrEmpty() || !ContactSummary.IsNullOrEmpty();
            }
        }

        /// <summary>
        /// Indicates whether the profile has experience.
        /// </summary>
        public bool HasExperience
        {
            get
            {

                return !ContactExperience.IsNullOrEmpty();
            }
        }

        /// <summary>
        /// Indicates whether the profile has multiple avatars to switch.
        /// </summary>
        public bool HasMultiAvatar
        {
            get
            {
                // Switching needs at least two primary avatars. Additional avatars are not
                // counted.
                return this.avatarUrlsById.Count > 1;
            }
        }

        /// <summary>
        /// The minevio feed status updates.
        /// </summary>
        private List<SocialFeedItem> minevioFeeds;

        /// <summary>
        /// Gets the minevio feed status updates.
        /// </summary>
        public List<SocialFeedItem> MinevioFeeds
        {
            get
            {
                return this.minevioFeeds;
            }
            private set
            {
                this.minevioFeeds = value;
            }
        }

        /// <summary>
        /// The email status updates.
        /// </summary>
        private List<SearchResultItem> _emailFeeds;

        /// <summary>
        /// Gets the email feed status updates.
        /// </summary>
        public List<SearchResultItem> EmailFeeds
        {
            get
            {
                return this._emailFeeds;
            }
            private set
            {
                this._emailFeeds = value;
            }
        }

        /// <summary>
        /// The public social feed status updates.
        /// </summary>
        private List<SocialFeedItem> _publicFeeds;

        /// <summary>
        /// Gets the public social feed status updates.
        /// </summary>
        public List<SocialFeedItem> PublicFeeds
        {
            get
            {
                return this._publicFeeds;
            }
            private set
            {
                this._publicFeeds = value;
            }
        }

        /// <summary>
        /// Indicates whether the display name of the profile that belongs to a contact was not found.
        /// </summary>
        public bool IsUserNotFound
        {
            get
            {
                // This stays false while no provider has reported, while any provider is still
                // searching, or when no contact is set. It becomes true only when all providers
                // have finished and no profile was stored.
                if (this.finishedSearchingByProviderId.Any())
                {
                    if (this.finishedSearchingByProviderId.Values.All(b => b) && this.contact != null)
                    {
                        return !this.HasProfies;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Gets the profile avatar by id.
        /// </summary>
        /// <param name="profileId">The profile id.</param>
        /// <returns>The avatar URL.</returns>
        public string GetProfileAvatar(SocialProfileId profileId)
        {
            // Primary avatars take precedence over additional ones for the same profile.
            return this.avatarUrlsById.GetValue(profileId) ?? this.additionalAvatarUrlsById.GetValue(profileId);
        }

        /// <summary>
        /// Gets the profile by id.
        /// </summary>
        /// <param name="profileId">The profile id.</param>
        /// <returns>The profile.</returns>
        public SocialProfile GetProfile(SocialProfileId profileId)
        {
            return this.profilesForContact.GetValue(profileId);
        }

        /// <summary>
        /// Gets the profile id by provider id.
        /// </summary>
        /// <param name="providerId">The provider id.</param>
        /// <returns>The social profile id.</returns>
        public SocialProfileId GetProfileId(string providerId)
        {
            return this.profileIdByProviderId.GetValue(providerId);
        }

        /// <summary>
        /// Determines whether the profile with the provider id is finished searching.
        /// </summary>
        /// <param name="providerId">The provider id.</param>
        /// <returns>Whether the profile is finished searching.</returns>
        public bool IsFinishedSearching(string providerId)
        {
            return this.finishedSearchingByProviderId.GetValue(providerId);
        }

        /// <summary>
        /// Sets the specified contact.
        /// </summary>
        /// <param name="selectedContact">The selected contact.</param>
        /// <param name="additionalContacts">The additional contacts for the social bar.</param>
        public void SetSelectedContact(Contact selectedContact, List<Contact> additionalContacts)
        {
            lock (this.locker)
            {
                try
                {
                    // The current contact is dropped when no contact is selected, when there are
                    // no participants yet, or when the new selection differs from it by email or
                    // display name.
                    if ((selectedContact == null || this.Participants.IsNullOrEmpty() || (this.contact != null && (this.contact.Email != selectedContact.Email || this.contact.DisplayName != selectedContact.DisplayName))))
                        this.contact = null;

                    if (selectedContact != null)
                    {
                        // Whenever a contact is passed, it becomes the current contact, even if
                        // the participant list turns out to be unchanged below.
                        this.contact = selectedContact;
                        if (additionalContacts != null
                            && additionalContacts.Count == this.Participants.Count)
                        {
                            // Compare lists
                            bool isSame = true;
                            // Participants are compared by reference, in order. A list holding
                            // equal contacts in a different order counts as changed and is
                            // rebuilt.
                            for (int i = 0; i < this.Participants.Count; i++)
                            {
                                if (additionalContacts[i] != this.Participants[i])
                                {
                                    isSame = false;
                                    break;
                                }
                            }

                            // Returning here still runs the finally block, so ParticipantsChanged
                            // fires even when the list is left as it was.
                            if (isSame)
                                return;
                        }
                        // The same list instance is reused, so holders of Participants see the new
                        // contents.
                        this.Participants.Clear();
                        if (additionalContacts == null)
                        {
                            this.Participants.Add(selectedContact);
                        }
                        else
                        {
                            this.Participants.AddRange(additionalContacts);
                        }

                        // The selected contact must always be in the list, with SelectedNameIndex
                        // pointing at it. For example, with additional contacts [A, B] and
                        // selection C, the list becomes [A, B, C] and the index is 2.
                        int index = this.Participants.IndexOf(selectedContact);
                        if (index < 0)
                        {
                            this.Participants.Add(selectedContact);
                            SelectedNameIndex = this.Participants.Count - 1;
                        }
                        else
                            SelectedNameIndex = index;
                    }
                    else
                    {
                        this.Participants.Clear();
                    }
                }
                finally
                {
                    // This sits in finally so listeners hear about the change even on an early
                    // return or an exception. It runs while the lock is held.
                    SolvaTraContext.Context.InvokeForm(() => this.Raise(ParticipantsChanged));
                }
            }
        }

        /// <summary>
        /// Adds a new social profile.
        /// </summary>
        /// <param name="profile">The profile.</param>
        public void AddSocialProfile(SocialProfile profile)
        {
            lock (this.locker)
            {
                // Only one profile is kept per provider. Adding a new one first drops the old
                // profile, its avatar, a status that came from it, and that provider's feeds.
                this.RemoveProfileByProviderId(profile.Id.ProviderId);
                this.profileIdByProviderId[profile.Id.ProviderId] = profile.Id;
                this.profilesForContact[profile.Id] = profile;
                if (!profile.Id.IsPublicProfile && profile.Status != null)
                {
                    // Only non-public profiles feed the status. The newest one by Time is kept,
                    // and a tie keeps the earlier one.
                    if (this.latestStatus == null || profile.Status.Time > this.latestStatus.Time)
                        this.latestStatus = profile.Status;
                }

                // Change events from the add and set methods are posted through InvokeFormAsync,
                // so listeners may run after further changes have been made.
                SolvaTraContext.Context.InvokeFormAsync(() => this.Raise(ProfilesDataChanged));
            }
        }

        /// <summary>
        /// Adds a new social profile which was not found.
        /// </summary>
        /// <param name="profileId">The profile id.</param>
        public void AddProfileNotFound(SocialProfileId profileId)
        {
            lock (this.locker)
            {
                // A "not found" entry still records the provider's profile id, so GetProfileId
                // returns it, but no profile is stored for it.
                this.RemoveProfileByProviderId(profileId.ProviderId);
                this.profileIdByProviderId[profileId.ProviderId] = profileId;

                SolvaTraContext.Context.InvokeFormAsync(() => this.Raise(ProfilesDataChanged));
            }
        }

        /// <summary>
        /// Adds a new profile avatar.
        /// </summary>
        /// <param name="profileId">The profile id.</param>
        /// <param name="imageFileName">The profile avatar image file name.</param>
        public void AddProfileAvatar(SocialProfileId profileId, string imageFileName)
        {
            // A null profile id is ignored without logging.
            if (profileId == null)
                return;

            lock (this.locker)
            {
                string providerId = profileId.ProviderId;

                // An avatar is recorded only if its file exists on disk. A missing file is logged
                // and no event is raised.
                if (File.Exists(imageFileName))
                {
                    this.avatarUrlsById[profileId] = imageFileName;

                    // Avatar priority: a LinkedIn avatar always becomes primary. Otherwise the
                    // first avatar that arrives is primary, until the default provider's avatar
                    // replaces it, unless LinkedIn already holds the spot.
                    if (this.primarySocialProfileId == null || providerId == "LinkedIn")
                    {
                        this.primarySocialProfileId = profileId;
                    }
                    else if (this.primarySocialProfileId.ProviderId != "LinkedIn")
                    {
                        IMinevioServiceProvider defaultProvider = SolvaTraContext.Context.ProvidersManager.GetDefaultProvider();
                        if (defaultProvider != null && providerId == defaultProvider.UniqueId)
                        {
                            this.primarySocialProfileId = profileId;
                        }
                    }

                    SolvaTraContext.Context.InvokeFormAsync(() => this.Raise(AvatarDataChanged));
                }
                else
                {
                    ccLogger.WarnFormat("Avatar URL not found, ignoring. [{0}] [{1}]", providerId, imageFileName);
                }
            }
        }

        /// <summary>
        /// Adds an additional profile avatar.
        /// </summary>
        /// <param name="profileId">The profile id.</param>
        /// <param name="imageFileName">The profile avatar image filename.</param>
        public void AddAdditionalProfileAvatar(SocialProfileId profileId, string imageFileName)
        {
            if (profileId == null)
                return;

            lock (this.locker)
            {
                if (File.Exists(imageFileName))
                {
                    // Additional avatars are used only by GetProfileAvatar, as a fallback. They
                    // never count toward HasMultiAvatar, and SwitchAvatar never picks them.
                    this.additionalAvatarUrlsById[profileId] = imageFileName;
                    SolvaTraContext.Context.InvokeFormAsync(() => this.Raise(AvatarDataChanged));
                }
                else
                {
                    ccLogger.WarnFormat("Avatar URL not found, ignoring. [{0}] [{1}]", profileId, imageFileName);
                }
            }
        }

        /// <summary>
        /// Sets the provider searching state.
        /// </summary>
        /// <param name="providerIds">The provider ids.</param>
        /// <param name="finishedSearching">Whether finished searching.</param>
        public void SetProviderSearchingState(bool finishedSearching, params string[] providerIds)
        {
            lock (this.locker)
            {
                foreach (string providerId in providerIds)
                {
                    // A later call for the same provider overwrites its state. Provider ids that
                    // are never passed keep no entry and do not block IsUserNotFound.
                    this.finishedSearchingByProviderId[providerId] = finishedSearching;
                }

                SolvaTraContext.Context.InvokeFormAsync(() => this.Raise(ProvidersDataChanged));
            }
        }

        /// <summary>
        /// Clears the social profile data.
        /// </summary>
        public void ClearSocialData()
        {
            lock (this.locker)
            {
                // The contact, participants and selected index are left as they are. Only the data
                // found for them is reset.
                this.MinevioFeeds.Clear();
                this.EmailFeeds.Clear();
                this.PublicFeeds.Clear();
                this.globalUpdatesByProviderId.Clear();
                this.feedsByProviderId.Clear();

                this.avatarUrlsById.Clear();
                this.additionalAvatarUrlsById.Clear();
                this.finishedSearchingByProviderId.Clear();
                this.profilesForContact.Clear();
                this.profileIdByProviderId.Clear();

                this.latestStatus = null;
                this.primarySocialProfileId = null;
                // The cleared event is raised through InvokeForm, not the async variant used by
                // the add methods.
                SolvaTraContext.Context.InvokeForm(() => this.Raise(SocialDataCleared));
            }
        }

        /// <summary>
        /// Switches between avatars when multiple available.
        /// </summary>
        public void SwitchAvatar()
        {
            lock (this.locker)
            {
                if (this.avatarUrlsById.Count > 1)
                {
                    // This cycles to the key after the primary in dictionary enumeration order,
                    // wrapping to the first key. With keys [A, B, C] and primary B the result is
                    // C; with primary C the loop ends and A is kept.
                    SocialProfileId nextAvatarId = null;

                    bool found = false;
                    foreach (SocialProfileId id in this.avatarUrlsById.Keys)
                    {
                        if (nextAvatarId == null)
                        {
                            nextAvatarId = id;
                        }
                        else if (found)
                        {
                            nextAvatarId = id;
                            break;
                        }

                        // The first key is held as the wrap-around fallback. The flag marks that
                        // the previous key was the primary.
                        found = id == this.primarySocialProfileId;
                    }

                    this.primarySocialProfileId = nextAvatarId;

                    SolvaTraContext.Context.InvokeForm(() => this.Raise(AvatarDataChanged));
                }
            }
        }

        /// <summary>
        /// Raises all contact events.
        /// </summary>
        public void RaiseAllContactEvents()
        {
            lock (this.locker)
            {
                // Cleared is raised first so listeners reset before being refilled. Profile and
                // avatar events are skipped when there are no profiles. These are raised directly
                // on the calling thread, not through InvokeForm.
                this.Raise(this.SocialDataCleared);
                this.Raise(this.ParticipantsChanged);
                if (this.HasProfies)
                {
                    this.Raise(this.ProfilesDataChanged);
                    this.Raise(this.AvatarDataChanged);
                }
                this.Raise(this.ProvidersDataChanged);
            }
        }

        /// <summary>
        /// Sets the minevio feeds.
        /// </summary>
        /// <param name="feedsCollection">The feeds collection.</param>
        public void SetMinevioFeeds(SocialFeedsCollection feedsCollection)
        {
            lock (this.locker)
            {
                try
                {
                    // The first feed set from a provider is merged in and the list re-sorted. A
                    // repeat from the same provider rebuilds the whole list, so its old items are
                    // replaced rather than duplicated.
                    bool wasAdded = !this.feedsByProviderId.ContainsKey(feedsCollection.ProfileId.ProviderId);

                    this.feedsByProviderId[feedsCollection.ProfileId.ProviderId] = feedsCollection.Feeds;

                    if (wasAdded)
                    {
                        this.MinevioFeeds.AddRange(feedsCollection.Feeds);
                        this.MinevioFeeds.Sort((a, b) => b.Time.CompareTo(a.Time));
                    }
                    else
                    {
                        this.BuildProviderMinevioFeeds();
                    }

                    SolvaTraContext.Context.InvokeFormAsync(() => this.Raise(MinevioFeedsFound));
                }
                catch (Exception ex)
                {
                    ccLogger.Error("Error filtering Minevio feeds", ex);
                }
            }
        }

        /// <summary>
        /// Sets the email feeds.
        /// </summary>
        /// <param name="feeds">The feeds.</param>
        public void SetEmailFeeds(IEnumerable<SearchResultItem> feeds)
        {
            lock (this.locker)
            {
                // Email feeds are appended on every call and never replaced. Only ClearSocialData
                // empties them.
                this.EmailFeeds.AddRange(feeds);
                // All feed lists are kept newest first.
                this.EmailFeeds.Sort((a, b) => b.Time.CompareTo(a.Time));

                SolvaTraContext.Context.InvokeFormAsync(() => this.Raise(OutlookFeedsFound));
            }
        }

        /// <summary>
        /// Sets the public feeds.
        /// </summary>
        /// <param name="feedsCollection">The feeds collection.</param>
        public void SetPublicFeeds(SocialFeedsCollection feedsCollection)
        {
            lock (this.locker)
            {
                // A later collection from the same provider replaces the earlier one before the
                // list is rebuilt.
                this.globalUpdatesByProviderId[feedsCollection.ProfileId.ProviderId] = feedsCollection.Feeds;
                this.BuildPublicFeeds();

                SolvaTraContext.Context.InvokeFormAsync(() => this.Raise(PublicFeedsFound));
            }
        }

        /// <summary>
        /// Gets the provider profile by provider id.
        /// </summary>
        /// <param name="providerId">The provider id.</param>
        /// <returns>The social profile.</returns>
        private SocialProfile GetProviderProfile(string providerId)
        {
            SocialProfileId profileId = this.profileIdByProviderId.GetValue(providerId);

            if (profileId != null && !profileId.IsEmpty)
            {
                // An empty profile id, such as one from a profile that was not found, yields null
                // instead of a lookup.
                return this.profilesForContact.GetValue(profileId);
            }

            return null;
        }

        /// <summary>
        /// Gets the resolved value from the profiles prioritizing specific providers.
        /// </summary>
        /// <typeparam name="T">The value type.</typeparam>
        /// <param name="getValue">The getter function.</param>
        /// <returns>The resolved value.</returns>
        private T ResolveValueFromProfiles<T>(Func<SocialProfile, T> getValue) where T : class
        {
            T value = default(T);

            foreach (SocialProfile p in this.profilesForContact.Values.Where(p => !p.Id.IsPublicProfile))
            {
                // Among non-public profiles, the first non-null value in dictionary enumeration
                // order wins. A later profile never overrides it.
                value = value ?? (p != null ? getValue(p) : null);
            }

            SocialProfile linkin = this.LinkinProfile;
            SocialProfile facebook = this.FacebookProfile;
            SocialProfile twitter = this.TwitterProfile;
            SocialProfile producteev = this.ProducteevProfile;

            // After that, the fallbacks run in fixed order: LinkedIn, Facebook, Twitter,
            // Producteev. The result is null when none has a value.
            value = value ?? (linkin != null ? getValue(linkin) : null);
            value = value ?? (facebook != null ? getValue(facebook) : null);
            value = value ?? (twitter != null ? getValue(twitter) : null);
            value = value ?? (producteev != null ? getValue(producteev) : null);

            return value;
        }

        /// <summary>
        /// Raises the specified action if it is not null.
        /// </summary>
        /// <param name="action">The action to raise.</param>
        private void Raise(Action action)
        {
            // Handlers run while the lock is held. Monitor locks are re-entrant, so calls from
            // methods that already hold the lock do not block. A handler that waits on another
            // thread which needs this lock would deadlock.
            lock (this.locker)
            {
                if (action != null)
                {
                    action();
                }
            }
        }

        /// <summary>
        /// Removes the profile by provider id.
        /// </summary>
        /// <param name="providerId">The provider id.</param>
        private void RemoveProfileByProviderId(string providerId)
        {
            SocialProfileId profileId;
            if (this.profileIdByProviderId.TryGetValue(providerId, out profileId))
            {
                this.profilesForContact.Remove(profileId);
                this.avatarUrlsById.Remove(profileId);

                if (this.primarySocialProfileId == profileId)
                {
                    // When the primary profile is removed, the primary passes to any remaining
                    // avatar in enumeration order, or becomes null if none remain.
                    this.primarySocialProfileId = this.avatarUrlsById.Keys.FirstOrDefault();
                }

                // A status is dropped when its profile is replaced. It is not recomputed from the
                // other profiles until another profile arrives.
                if (this.latestStatus != null && this.latestStatus.Id == profileId)
                    this.latestStatus = null;

                // Public profiles own public feeds and other profiles own Minevio feeds. Each list is
                // rebuilt and signalled only if something was actually removed.
                if (profileId.IsPublicProfile)
                {
                    if (this.globalUpdatesByProviderId.Remove(profileId.ProviderId))
                    {
                        this.BuildPublicFeeds();

                        SolvaTraContext.Context.InvokeFormAsync(() => this.Raise(PublicFeedsFound));
                    }
                }
                else
                {
                    if (this.feedsByProviderId.Remove(profileId.ProviderId))
                    {
                        this.BuildProviderMinevioFeeds();

                        SolvaTraContext.Context.InvokeFormAsync(() => this.Raise(MinevioFeedsFound));
                    }
                }
            }
        }

        /// <summary>
        /// Builds the provider minevio feeds.
        /// </summary>
        private void BuildProviderMinevioFeeds()
        {
            // The list is cleared and refilled in place, not replaced, so references to MinevioFeeds
            // handed out earlier stay valid.
            this.MinevioFeeds.Clear();

            foreach (SocialFeedItem[] feeds in this.feedsByProviderId.Values)
            {
                this.MinevioFeeds.AddRange(feeds);
            }

            this.MinevioFeeds.Sort((a, b) => b.Time.CompareTo(a.Time));
        }

        /// <summary>
        /// Builds the provider public feeds.
        /// </summary>
        private void BuildPublicFeeds()
        {
            this.PublicFeeds.Clear();

            SocialFeedItem[] feeds;

            // Only Facebook and Twitter updates reach PublicFeeds. Public feeds stored under any
            // other provider id are kept but never shown.
            if (this.globalUpdatesByProviderId.TryGetValue("Facebook", out feeds))
            {
                this.PublicFeeds.AddRange(feeds);
            }

            if (this.globalUpdatesByProviderId.TryGetValue("Twitter", out feeds))
            {
                this.PublicFeeds.AddRange(feeds);
            }

            this.PublicFeeds.Sort((a, b) => b.Time.CompareTo(a.Time));
        }

        #endregion
    }
}
