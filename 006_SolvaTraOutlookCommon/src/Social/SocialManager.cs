/*
 * Connects the address book's contact selection to social-network lookups for each explorer
 * window. Account-based providers (Twitter, Facebook, LinkedIn) are built from account settings,
 * kept by provider name and each paired with a one-shot timer that pings it. Other social sources
 * are added from the providers manager and the Producteev manager. A selected contact with an
 * email address gets a new SocialSession per explorer that runs on a worker thread over all
 * connected providers. Stored profiles are merged into summaries and logs. Initialize must be
 * called after construction, and selections that arrive before it finishes are replayed once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using JetBrains.Annotations;
using Office.Common;
using Office.Common.ContextEvents;
using SolvaTra.Common;
using SolvaTra.Common.Config;
using SolvaTra.Common.Config.Account;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects;
using SolvaTra.Common.Objects.Social;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common.Social.Storage;
using SolvaTra.Providers.Facebook;
using SolvaTra.Providers.LinkedIn;
using SolvaTra.Providers.Twitter;

namespace SolvaTra.Outlook.Common.Social
{
    /// <summary>
    /// Not thread-safe apart from the data-context map: providers, timers, sessions and the recent
    /// queue are changed without locks from event handlers, timer callbacks and ping callbacks.
    /// </summary>
    public sealed class SocialManager : IDisposable
    {
        #region Fields

        private static readonly ILog logger;

        /// <summary>
        /// One-shot timer per account-based provider, keyed by the same ProviderName as
        /// _socialProviders so the two maps are added to and removed from together.
        /// </summary>
        private readonly Dictionary<string, Timer>              _timers;
        private readonly Dictionary<string, ISocialProvider>    _socialProviders;
        /// <summary>
        /// The current session for each explorer id; a new selection disposes and replaces the
        /// previous one.
        /// </summary>
        private readonly Dictionary<nint, SocialSession>        _sessions;
        /// <summary>
        /// Holds at most five distinct contacts, oldest first, used as the set of contacts GetLogs
        /// reports on.
        /// </summary>
        private readonly Queue<Contact> _recent;

        /// <summary>
        /// Guarded by lock(_contexts) in every access, since contexts are created on demand and
        /// removed when an explorer closes.
        /// </summary>
        private readonly Dictionary<nint, SocialBarDataContext> _contexts;

        /// <summary>
        /// A due time of -1 ms is the Timer infinite value, so a timer scheduled with this default
        /// never fires until a connectivity check request shortens the interval.
        /// </summary>
        private static readonly TimeSpan TimersIntervalDefault = TimeSpan.FromMilliseconds(-1);

        /// <summary>
        /// Due time used both when a provider timer is created and when a ping re-arms it; switches
        /// between the infinite default and 10 seconds.
        /// </summary>
        private TimeSpan _timersInterval;
        private SocialStorageHandler _socialStorage;
        private bool _initialized;
        /// <summary>
        /// Only the last selection made before initialization completes is kept; earlier ones are
        /// overwritten.
        /// </summary>
        private ContactSelectedEventArgs _initEventArgs;

        #endregion

        #region Constructor

        static SocialManager()
        {
            logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        }

        /// <summary>
        /// Default ctor. Does not initialize. To initialize, use Initialize().
        /// </summary>
        public SocialManager()
        {
            // Successful is set as the last step, so an exception in any subscription leaves it
            // false.
            using(var odc = new ODC("SocialManager", "ctor"))
            {
                _sessions = new Dictionary<nint, SocialSession>();
                _contexts = new Dictionary<nint, SocialBarDataContext>();
                _socialProviders = new Dictionary<string, ISocialProvider>(4);
                _timers = new Dictionary<string, Timer>(4);
                _recent = new Queue<Contact>(5);
                _timersInterval = TimersIntervalDefault;

                // The handlers are attached here rather than in Initialize, so selections are
                // captured even before initialization; OnContactSelected parks them until
                // OnInitialized runs.
                SolvaTraContext.Context.GetEventHolder<InstanceCloseEventArgs>().Event            += OnContextInstanceClose;
                SolvaTraContext.Context.GetEventHolder<ContactSelectedEventArgs>().Interceptor    += OnContactSelectedIntercept;
                SolvaTraContext.Context.GetEventHolder<ContactSelectedEventArgs>().Event          += OnContactSelected;

                odc.Successful = true;
            }
        }

        #endregion

        #region Methods

        #region Public

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsEmpty()
        {
            // Counts only account-based providers; the providers-manager and Producteev sources
            // used by GetConnectedProviders are not included.
            return _socialProviders.Count == 0;
        }

        /// <summary>
        /// Initialized the social manager.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize()
        {
            // The flag is set only later, by OnInitialized through InvokeFormAsync, not during
            // this method.
            if (_initialized)
            {
                logger.Warn("The social manager was already initialized...");
                return;
            }

            using (var odc = new ODC("SocialManager", "init"))
            {
                // Storage must exist before providers or sessions are used, since IsEmailBlacked,
                // GetSummary, GetLogs and every SocialSession read from it.
                _socialStorage = new SocialStorageHandler(null);

                logger.Info("Initializing Social accounts...");
                InitializeSocialProviders();

                AccountsConfigManager.DetectedAccountAdded += OnDetectedAccountAdded;
                AccountsConfigManager.DetectedAccountDeleted += OnDetectedAccountDeleted;

                SolvaTraContext.Context.GetEventHolder<RequestConnectivityCheckEventArgs>().Event += OnRequestConnectivityCheckEvent;
                // Marking the manager initialized is deferred to this asynchronous invoke, so any
                // selection queued in the meantime is replayed from OnInitialized.
                SolvaTraContext.Context.InvokeFormAsync(OnInitialized);

                odc.Successful = true;
            }
        }

        /// <summary>
        /// Gets the social bar datacontext of the specified explorerId.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SocialBarDataContext GetDataContext(nint explorerId)
        {
            // Creates the context lazily on first request, so both callers and the intercept
            // handler share one instance per explorer id.
            lock(_contexts)
            {
                SocialBarDataContext context;

                if(!_contexts.TryGetValue(explorerId, out context))
                {
                    context = new SocialBarDataContext(explorerId);
                    _contexts[explorerId] = context;
                }

                return context;
            }
        }

        /// <summary>
        /// Returns true if the specified email is blacked for social networks.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsEmailBlacked(string email)
        {
            return _socialStorage.IsEmailBlacked(email);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public long GetEntityId(Contact contact)
        {
            return _socialStorage.GetEntityId(contact, false);
        }

        /// <summary>
        /// Searches social profiles on the specified provider by the specified search term.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SearchProfiles(nint explorerId, string providerId, string searchTerm, IOperationHandle operation, Action<SocialProfile[]> callback)
        {
            SocialSession session;
            // Does nothing when the explorer has no session, which is the case until a contact
            // with an email address has been selected in it.
            if(_sessions.TryGetValue(explorerId, out session))
                session.SearchProfiles(providerId, searchTerm, operation, callback);
        }

        /// <summary>
        /// Links a remote social profile to a local social profile.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void LinkProfile(nint explorerId, SocialProfileId profileId, LinkProfileConflictResolution resolution)
        {
            SocialSession session;
            if(_sessions.TryGetValue(explorerId, out session))
                session.LinkProfile(profileId, resolution);
        }

        /// <summary>
        /// Get an EntitySummary for the given entity, containing the aggregated Social Network profiles
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [NotNull]
        public EntitySummary GetSummary(long entityId)
        {
            // Collects at most one stored profile per connected provider: the profile id is looked
            // up by entity and provider name, and null or empty ids and missing profiles are
            // skipped.
            var profiles = new List<SocialProfile>();
            foreach(var provider in GetConnectedProviders())
            {
                var profileId = _socialStorage.GetProfileId(entityId, provider.ProviderName);
                if (profileId != null && !profileId.IsEmpty)
                {
                    var socialProfile = _socialStorage.GetSocialProfile(profileId);
                    if (socialProfile != null)
                    {
                        profiles.Add(socialProfile);
                    }
                }
            }

            // Each summary field below takes the first non-empty value in this order. For example,
            // if the default provider's profile has no Title but the LinkedIn profile has one,
            // position comes from LinkedIn.
            profiles = OrderByImportance(profiles);

            var title = GetSummaryProperty(profiles, p => p.DisplayName);
            var pictureUrl = GetSummaryProperty(profiles, p => p.AvatarUri);

            var position = GetSummaryProperty(profiles, p => p.Title);
            var company = GetSummaryProperty(profiles, p => p.Company);
            var phone = GetSummaryProperty(profiles, p => p.PhoneNumber);

            // The summary is never null; with no profiles every field is null and the profile
            // array is empty.
            return new EntitySummary(title, pictureUrl, position, company, phone, profiles.ToArray());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Dictionary<Contact, SocialEntityLogMessage[]> GetLogs()
        {
            // we store a dictionary of entity id by contact so we don't evoke getentityid for each log (we only have latest contacts
            var entityIds = _recent.Distinct().ToDictionary(c => c, c => _socialStorage.GetEntityId(c, false));

            // get all logs in one query
            var logs = _socialStorage.GetLogs(entityIds.Values.Distinct().ToArray());

            // Every recent contact gets an entry, with an empty array when no log matches its
            // entity id; messages are sorted by Time ascending.
            return _recent.ToDictionary(c => c, c => logs.Where(m => m.EntityId == entityIds[c]).OrderBy(m => m.Time).ToArray());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // Only the storage is released; provider timers and event subscriptions stay in place.
            _socialStorage.SafeDispose();
        }

        #endregion

        #region Private

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnInitialized()
        {
            // Set on the form thread after Initialize has scheduled this call, which opens
            // OnContactSelected to normal handling.
            _initialized = true;

            if (_initEventArgs != null)
            {
                logger.Info("Handling contact selected event from init...");
                // Replays the parked selection with a null sender; after this it follows the same
                // path as a live selection.
                OnContactSelected(null, _initEventArgs);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeSocialProviders()
        {
            foreach(AccountSettings accountSettings in AccountsConfigManager.GetAccounts())
            {
                // Accounts rejected by validation, such as unsupported types or networks disabled
                // by machine setting, never get a provider or timer.
                if(ValidateSocialProvidersAccountSettings(accountSettings))
                    AddSocialProvider(accountSettings);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnDetectedAccountDeleted(object sender, AccountSettingDeletedEventArgs eventArgs)
        {
            // Unlike the added handler, no exception handling wraps this call.
            RemoveSocialProvider(eventArgs.Account);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnDetectedAccountAdded(object sender, AccountSettingAddedEventArgs eventArgs)
        {
            try
            {
                AccountSettings accountSettings = eventArgs.Account;

                // Exceptions here, including the Dictionary.Add failure when a provider with the
                // same ProviderName is already registered, are caught and logged, so the account
                // is skipped.
                if(ValidateSocialProvidersAccountSettings(accountSettings))
                    AddSocialProvider(accountSettings);
            }
            catch (Exception e)
            {
                logger.ErrorFormatEx("Failed to add account to social manager '{0}'", e, eventArgs.Account);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void RemoveSocialProvider(AccountSettings accountSettings)
        {
            // social manager hands over social provider for any account type
            if (null == accountSettings || AccountType.NotSet == accountSettings.AccountType)
                return;

            // Matches on the account UniqueId, then uses the provider's name as the key for both
            // maps.
            ISocialProvider socialProvider = _socialProviders.Values.FirstOrDefault(p => p.Account.UniqueId == accountSettings.UniqueId);
            if (socialProvider != null)
            {
                string id = socialProvider.ProviderName;
                // The timer is disposed before removal so no further ping is scheduled for the
                // removed provider.
                _timers[id].Dispose();
                _socialProviders.Remove(id);
                _timers.Remove(id);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddSocialProvider(AccountSettings accountSettings)
        {
            ISocialProvider socialProvider = CreateSocialProvider(accountSettings);

            // CreateSocialProvider returns null for unsupported types and for construction
            // failures; both are skipped silently here.
            if (null == socialProvider)
                return;

            _socialProviders.Add(socialProvider.ProviderName, socialProvider);

            // One-shot timer: period -1 ms means it fires at most once per due time, and
            // CheckSocialProviderConnection re-arms it after each ping completes.
            Timer timer = new Timer(CheckSocialProviderConnection, socialProvider, _timersInterval, TimeSpan.FromMilliseconds(-1));
            _timers.Add(socialProvider.ProviderName, timer);
        }

        /// <summary>
        /// checks social provider's connectivity, based on a timer - one timer per provider
        /// </summary>
        /// <param name="state">a social provider</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CheckSocialProviderConnection(object state)
        {
            // State is the provider passed when the timer was created in AddSocialProvider.
            var provider = (ISocialProvider)state;
            string providerName = provider.ProviderName;

            // invoke ping, that ultimately changes connection state
            provider.Ping(connectionState =>
            {
                Timer timer;
                // Re-arms only if the provider is still registered; a provider removed while its
                // ping was in flight is not scheduled again. With the default interval the re-arm
                // leaves the timer idle.
                if (_timers.TryGetValue(providerName, out timer))
                    timer.Change(_timersInterval, TimeSpan.FromMilliseconds(-1));
            });

        }

        /// <summary>
        /// Handles connectivity request.
        /// This is invoked when requested.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="eventArgs"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnRequestConnectivityCheckEvent(object sender, RequestConnectivityCheckEventArgs eventArgs)
        {
            // in certain scenarios it may worth the prioritize call to connectivity check
            // for example, requesting this upon contact selection 

            // This method is invoked when requesting a connectivity check
            if(eventArgs.Start)
            {
                // Check connectivity to all social providers very shortly
                _timersInterval = TimeSpan.FromSeconds(10);

                // Raises a state-changed event whose old and new states are both the provider's
                // current state, letting listeners refresh without a real state change.
                foreach (ISocialProvider s in _socialProviders.Values)
                {
                    ConnectionStateChangedEventArgs args = new ConnectionStateChangedEventArgs(
                        s.Account, s.ConnectionState, s.ConnectionState);

                    // Worked cycle for Start: the interval becomes 10 s, each timer below fires at
                    // once, each ping callback re-arms for 10 s, and pings repeat about every 10 s
                    // after each completion until a request with Start false arrives.
                    SolvaTraContext.Context.InvokeAsync(this, args);
                }
            }
            else
                _timersInterval = TimersIntervalDefault;

            // check connectivity now
            foreach (Timer timer in _timers.Values)
            {
                // note: this only affect the next tick, after connectivity check was invoked
                if (TimersIntervalDefault == _timersInterval)
                    timer.Change(_timersInterval, TimeSpan.FromMilliseconds(-1));
                else
                    timer.Change(0, -1); // start now
            }

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ValidateSocialProvidersAccountSettings(AccountSettings p)
        {
            // Only the three supported network types can pass; any other account type returns
            // false.
            switch(p.AccountType)
            {
                case AccountType.Twitter:
                    return !ConfigManager.IsSettingTrue(MachineSetting.DisableRemoteTwitter);

                case AccountType.Facebook:
                    return !ConfigManager.IsSettingTrue(MachineSetting.DisableRemoteFacebook);

                case AccountType.LinkedIn:
                    return !ConfigManager.IsSettingTrue(MachineSetting.DisableRemoteLinkedIn);

                default:
                    return false;
            }
        }

        /// <summary>
        /// Creates a social provider from the given account settings.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private ISocialProvider CreateSocialProvider(AccountSettings accountSettings)
        {
            try
            {
                // Constructor exceptions are caught below and logged, and null is returned so the
                // caller skips the account.
                logger.InfoFormat("Creating social provider for account type '{0}'", accountSettings.AccountType);

                switch(accountSettings.AccountType)
                {
                    case AccountType.Twitter:
                        return new TwitterSocialProvider(accountSettings);

                    case AccountType.Facebook:
                        return new FacebookSocialProvider(accountSettings);

                    case AccountType.LinkedIn:
                        return new LinkedInSocialProvider(accountSettings);

                    default:
                        logger.WarnFormat("Account type '{0}' is not supported as a social provider.", accountSettings.AccountType);
                        return null;
                }
            }
            catch(Exception e)
            {
                logger.ErrorFormatEx("Failed to create a social provider from account {0}", e, accountSettings);
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ISocialProvider GetProvider(string providerId)
        {
            ISocialProvider provider;
            // Lookup order: account-based providers by name, then the Producteev provider, then
            // the providers manager; null when none matches.
            if (_socialProviders.TryGetValue(providerId, out provider))
                return provider;

            // try insync
            var producteevProvider = OutlookContext.Context.ProducteevManager.SocialProvider;
            if (producteevProvider.ProviderName == providerId)
                return producteevProvider;

            // try to get by minevio service provider
            var minevioProvider = SolvaTraContext.Context.ProvidersManager.GetProviderById(providerId);
            if (null != minevioProvider)
                return minevioProvider.SocialService;

            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private IEnumerable<ISocialProvider> GetConnectedProviders()
        {
            // Lazy iterator: the providers manager and Producteev state are read only when
            // enumeration reaches them, so results reflect the moment of enumeration, which for
            // sessions is on the worker thread.
            foreach (var provider in _socialProviders.Values)
                yield return provider;

            var providers = SolvaTraContext.Context.ProvidersManager.GetProviders(false);
            foreach (var provider in providers)
                yield return provider.SocialService;

            // The Producteev provider is yielded last and only when its manager is not
            // disconnected.
            if (OutlookContext.Context.ProducteevManager.ConnectionState == ConnectionState.Disconnected)
                yield break;

            yield return OutlookContext.Context.ProducteevManager.SocialProvider;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<SocialProfile> OrderByImportance(List<SocialProfile> profiles)
        {
            SocialProfile profile = null;
            // Resulting order: the default provider's profile, the remaining non-public profiles,
            // the LinkedIn profile, then the remaining public profiles.
            var defaultProvider = SolvaTraContext.Context.ProvidersManager.GetDefaultProvider();

            if (null != defaultProvider)
                profile = profiles.FirstOrDefault(p => p.Id.ProviderId == defaultProvider.UniqueId);

            var sorted = new List<SocialProfile>();

            if (null != profile)
                sorted.Add(profile);

            sorted.AddRange(profiles.Where(p => !p.Id.IsPublicProfile && !ReferenceEquals(p, profile))); // insync
            // The variable is reused here, so the public-profile filter below excludes the
            // LinkedIn profile rather than the default provider's profile.
            profile = profiles.FirstOrDefault(p => p.Id.ProviderId == "LinkedIn"); // linkedin
            if (null != profile)
                sorted.Add(profile);

            sorted.AddRange(profiles.Where(p => p.Id.IsPublicProfile && !ReferenceEquals(p, profile)));

            return sorted;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static T GetSummaryProperty<T>(IEnumerable<SocialProfile> profiles, Func<SocialProfile, T> property)
            where T : class
        {
            foreach (var p in profiles)
            {
                T prop = property(p);
                // Returns the first value that IsNullOrEmpty does not reject, so profile order
                // decides which network supplies each summary field.
                if (!prop.IsNullOrEmpty())
                    return prop;
            }

            return null;
        }

        #endregion

        #region Events

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnContactSelectedIntercept(object sender, ContactSelectedEventArgs eventArgs)
        {
            // current context for outbound does not work. use the datacontext stored for this explorerId instead
            this.GetDataContext(eventArgs.SenderExplorerId)
                .SetSelectedContact(eventArgs.Contact, eventArgs.AdditionalContacts);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnContactSelected(object sender, ContactSelectedEventArgs eventArgs)
        {
            // Until OnInitialized runs, the selection is parked and no session is created.
            if (!_initialized)
            {
                logger.Info("The social manager is not fully initialized yet. The selected contact will be handled once the manager will initialized.");
                _initEventArgs = eventArgs;
                return;
            }

            SocialSession session;
            // The explorer's previous session is disposed before anything else, so a late result
            // from the old contact is not tied to the new selection.
            if (_sessions.TryGetValue(eventArgs.SenderExplorerId, out session))
                session.Dispose();

            SocialBarDataContext socialBarContext = this.GetDataContext(eventArgs.SenderExplorerId);
            // Cleared before the email check, so selecting a contact without an email leaves the
            // bar empty.
            socialBarContext.ClearSocialData();

            if(eventArgs.ContactEmail.IsNullOrEmpty())
            {
                logger.Debug("Ignoring profile change without email address.");
                return;
            }

            // Keeps the five most recent distinct contacts: when the queue is full the oldest is
            // dropped before the new one is added.
            if(!_recent.Contains(eventArgs.Contact))
            {
                // add most recent to queue
                if(_recent.Count == 5)
                    _recent.Dequeue();

                // add 5 most recent
                _recent.Enqueue(eventArgs.Contact);
            }

            // The session map is updated before the work item is queued, so SearchProfiles and
            // LinkProfile already reach the new session.
            session = new SocialSession(socialBarContext, _socialStorage, eventArgs.Contact, eventArgs.FeedsRequired);
            _sessions[eventArgs.SenderExplorerId] = session;

            // Provider lookups run on a thread-pool worker, keeping the event thread free.
            CommonUtils.QueueUserWorkItemSafe(logger, () => GetSocialData(session, eventArgs));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetSocialData(SocialSession session, ContactSelectedEventArgs eventArgs)
        {
            try
            {
                // Skips the lookup when the event arguments report they are no longer the current
                // operation, so a newer selection made before the worker started wins.
                if(eventArgs.IsCurrentOperation())
                    session.RunSession(GetConnectedProviders());
            }
            catch(Exception e)
            {
                logger.Error("Failed getting social data", e);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnContextInstanceClose(object sender, InstanceCloseEventArgs eventArgs)
        {
            try
            {
                // Get rid of the data context when explorer closes
                lock(_contexts)
                    _contexts.Remove(eventArgs.SenderExplorerId);
            }
            catch(Exception e)
            {
                logger.Error("Error removing data context.", e);
            }
        }

        #endregion

        #endregion
    }
}
