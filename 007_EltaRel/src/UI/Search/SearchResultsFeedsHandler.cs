/*
 * Keeps the per-type result feeds for one explorer window's search and notifies listeners whenever
 * they change. A search invocation for this window records its Guid, rebuilds the feeds and, for a
 * non-empty term, broadcasts a search request. Started, count and result events are applied only
 * when both their window handle and their Guid match, so events left over from an earlier search
 * are ignored. Result batches are added to their feed and contacts are merged by name. Once no
 * feed is in progress a search-finished event is broadcast, and every change ends with
 * FeedsUpdated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolvaTra.Common.Context;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Objects.SearchResults;
using SolvaTra.Common.Utilities;
using SolvaTra.Outlook.Common;
using SolvaTra.Outlook.Common.Events;
using SolvaTra.Outlook.Common.Events.Search;

namespace EltaRel.UI.Search
{
    internal sealed class SearchResultsFeedsHandler : IDisposable
    {
        private readonly IntPtr _explorerHandle;
        /// <summary>
        /// One entry per feed type, keyed by the type GetFeedsType returns. Only
        /// OnInvokeSearchEvent adds or clears entries; the other handlers index into the entries
        /// that already exist.
        /// </summary>
        private readonly Dictionary<SocialDataTypes, SearchResultsFeedsData> _feeds = new Dictionary<SocialDataTypes, SearchResultsFeedsData>();
        /// <summary>
        /// Guid of the latest search invoked for this window; started, count and result events that
        /// carry another Guid are dropped.
        /// </summary>
        private Guid _currentSearchGuid;

        /// <summary>
        /// Each subscribed handler first compares the event's SenderExplorerId with this handle, so
        /// instances for different windows can share the same event holders.
        /// </summary>
        public SearchResultsFeedsHandler(IntPtr explorerHandle)
        {
            ArgChecker.AssertArgNotNull(explorerHandle, "explorerHandle");
            _explorerHandle = explorerHandle;
            SolvaTraContext.Context.GetEventHolder<InvokeSearchEventArgs>().Event += OnInvokeSearchEvent;
            SolvaTraContext.Context.GetEventHolder<SearchResultsEventArgs>().Event += OnSearchResultsEvent;
            SolvaTraContext.Context.GetEventHolder<SearchStartedEventArgs>().Event += OnSearchStartedEvent;
            SolvaTraContext.Context.GetEventHolder<SearchCountResultEventArgs>().Event += OnSearchCountResultEvent;
            SolvaTraContext.Context.GetEventHolder<SuperSearchPreviewItemDeletedEventArgs>().Event += OnItemDeletedEvent;
        }
        /// <summary>
        /// Raised with no arguments after every change to the feeds; subscribers re-read Feeds to
        /// get the new state.
        /// </summary>
        public event Action FeedsUpdated;
        
        /// <summary>
        /// Returns the dictionary's live value view rather than a copy, so a caller holding it sees
        /// later rebuilds and additions.
        /// </summary>
        public ICollection<SearchResultsFeedsData> Feeds
        {
            get
            {
                return _feeds.Values;
            }
        }

        /// <summary>
        /// Removes the same five handlers the constructor added; without this the context's event
        /// holders keep referencing this instance and keep calling its handlers.
        /// </summary>
        public void Dispose()
        {
            SolvaTraContext.Context.GetEventHolder<InvokeSearchEventArgs>().Event -= OnInvokeSearchEvent;
            SolvaTraContext.Context.GetEventHolder<SearchResultsEventArgs>().Event -= OnSearchResultsEvent;
            SolvaTraContext.Context.GetEventHolder<SearchStartedEventArgs>().Event -= OnSearchStartedEvent;
            SolvaTraContext.Context.GetEventHolder<SearchCountResultEventArgs>().Event -= OnSearchCountResultEvent;
            SolvaTraContext.Context.GetEventHolder<SuperSearchPreviewItemDeletedEventArgs>().Event -= OnItemDeletedEvent;
        }
        private void OnInvokeSearchEvent(object sender, InvokeSearchEventArgs e)
        {
            if (e.SenderExplorerId == _explorerHandle)
            {
                // Stored before anything else so that events triggered by this search match it; a
                // later invocation replaces it, which turns this search's outstanding events
                // stale.
                _currentSearchGuid = e.Guid;
                // Each new search starts from empty feeds. Contacts and the service's files are
                // created with false, unlike mails, appointments and attachments.
                _feeds.Clear();
                _feeds.Add(SocialDataTypes.MailContact, new SearchResultsFeedsData(SocialDataTypes.MailContact, e.Guid, e.Term, false));
                _feeds.Add(SocialDataTypes.Mail, new SearchResultsFeedsData(SocialDataTypes.Mail, e.Guid, e.Term, true));
                _feeds.Add(SocialDataTypes.Appointment, new SearchResultsFeedsData(SocialDataTypes.Appointment, e.Guid, e.Term, true));
                _feeds.Add(SocialDataTypes.Attachment, new SearchResultsFeedsData(SocialDataTypes.Attachment, e.Guid, e.Term, true));
                _feeds.Add(SocialDataTypes.File, new SearchResultsFeedsData(SocialDataTypes.File, e.Guid, e.Term, false));
                // The task feed is added only while its manager reports a connection; otherwise
                // Feeds holds five entries instead of six.
                if (OutlookContext.Context.ProducteevManager.ConnectionState != ConnectionState.NotConnected)
                {
                    _feeds.Add(SocialDataTypes.ProducteevTask, new SearchResultsFeedsData(SocialDataTypes.ProducteevTask, e.Guid, e.Term, false));
                }
                // A null or empty term sends no request, yet FeedsUpdated still fires below so
                // listeners see the freshly cleared feeds.
                if (!e.Term.IsNullOrEmpty())
                {
                    SolvaTraContext.Context.Invoke<SearchRequestEventArgs>(this, new SearchRequestEventArgs(_explorerHandle, e.Guid, e.Term));
                }
                RaiseFeedsUpdatedEvent();
            }
        }
        private void OnSearchStartedEvent(object sender, SearchStartedEventArgs e)
        {
            if (e.SenderExplorerId == _explorerHandle && e.Guid == _currentSearchGuid)
            {
                // GetFeedsType counts a User result against the File feed. Each started search
                // raises the feed's counter, and the matching result event lowers it again.
                _feeds[GetFeedsType(e.ResultType)].IncrementSearches();
                RaiseFeedsUpdatedEvent();
            }
        }
        private void OnSearchCountResultEvent(object sender, SearchCountResultEventArgs e)
        {
            if (e.SenderExplorerId == _explorerHandle && e.Guid == _currentSearchGuid)
            {
                // Counts for contacts are not applied; only result batches change the contact
                // feed.
                if (e.ResultType != SocialDataTypes.MailContact)
                {
                    _feeds[GetFeedsType(e.ResultType)].UpdateCount(e.Count, e.HasMore);
                    RaiseFeedsUpdatedEvent();
                }
            }
        }
        private void OnSearchResultsEvent(object sender, SearchResultsEventArgs e)
        {
            if (e.SenderExplorerId == _explorerHandle && e.Guid == _currentSearchGuid)
            {
                // Decremented before the results are added, so when the last pending search
                // returns, the InProgress check below sees every feed finished within this same
                // call.
                _feeds[GetFeedsType(e.ResultType)].DecrementSearches();
                if (e.ResultType == SocialDataTypes.MailContact)
                {
                    AddContactsFeeds(e.Results);
                }
                else
                {
                    _feeds[GetFeedsType(e.ResultType)].AddFeeds(e.Results);
                }
                // Checked after every result batch across all feeds, including feeds that never
                // started a search; when none is in progress the finish event is broadcast before
                // FeedsUpdated.
                if (_feeds.All(pair => !pair.Value.InProgress))
                {
                    SolvaTraContext.Context.Invoke<SearchFinishedEventArgs>(this, new SearchFinishedEventArgs(_explorerHandle));
                }
                RaiseFeedsUpdatedEvent();
            }
        }
        /// <summary>
        /// A deleted preview item may appear in any of the mail, attachment or appointment feeds, so it is
        /// removed from all three by entry id.
        /// </summary>
        private void OnItemDeletedEvent(object sender, SuperSearchPreviewItemDeletedEventArgs e)
        {
            // Unlike the search events, no Guid check is made here, so a deletion applies to
            // whichever search currently fills the feeds.
            if (e.SenderExplorerId == _explorerHandle)
            {
                _feeds[SocialDataTypes.Mail].RemoveFeedByEntryId(e.ItemEntryId);
                _feeds[SocialDataTypes.Attachment].RemoveFeedByEntryId(e.ItemEntryId);
                _feeds[SocialDataTypes.Appointment].RemoveFeedByEntryId(e.ItemEntryId);
                RaiseFeedsUpdatedEvent();
            }
        }
        /// <summary>
        /// Each batch is merged with the contacts already in the feed rather than appended. The
        /// stored feeds and the new results are united, grouped by lowercased ContactName, merged
        /// per group and written back with ReplaceFeeds. Example: a stored "Ann Lee" and an
        /// incoming "ann lee" fall into one group and become one item. A null or empty batch leaves
        /// the feed untouched.
        /// </summary>
        private void AddContactsFeeds(IEnumerable<SearchResultItem> results)
        {
            if (!results.IsNullOrEmpty())
            {
                var contactsFeedData = _feeds[SocialDataTypes.MailContact];
                var groupedData = new List<SearchResultItem>();
                // Union drops items that compare equal before grouping, and every item is treated
                // as a ContactSearchResultItem.
                var feedItems = contactsFeedData.Feeds.Union(results).Cast<ContactSearchResultItem>();
                foreach (var item in feedItems.GroupBy(cr => cr.ContactName.ToLower()))
                {
                    var contactSearchResultFeedItem = MergeContacts(item.Key, item.ToList());
                    // MergeContacts returns null for groups with no email at all, so those
                    // contacts drop out of the feed.
                    if (contactSearchResultFeedItem != null)
                    {
                        groupedData.Add(contactSearchResultFeedItem);
                    }
                }
                var contactSearchResultItems = groupedData.ToArray();
                contactsFeedData.ReplaceFeeds(contactSearchResultItems);
            }
        }

        /// <summary>
        /// Merges one name group into its first item, which is changed in place and returned. Blank
        /// fields of the first item are filled from later items, and the emails and names of all
        /// items are collected in lowercase without duplicates; two emails that differ only in
        /// letter case count once. If no item has a non-empty email, the result is null, and an
        /// empty list also gives null.
        /// </summary>
        private static SearchResultItem MergeContacts(
            string contactName,
            List<ContactSearchResultItem> contactSearchResultFeedItems)
        {
            var contactSearchResultFeedItem = contactSearchResultFeedItems.FirstOrDefault();
            if (contactSearchResultFeedItem != null)
            {
                var emailsHashSet = new HashSet<string>();
                foreach (var email in contactSearchResultFeedItem.ContactEmails)
                {
                    if (!email.IsNullOrEmpty())
                    {
                        emailsHashSet.Add(email.ToLower());
                    }
                }
                var namesHashSet = new HashSet<string>();
                foreach (var name in contactSearchResultFeedItem.ContactNames)
                {
                    if (!name.IsNullOrEmpty())
                    {
                        namesHashSet.Add(name.ToLower());
                    }
                }
                // Starts at 1 because item 0 is the merge target; in a single-item group the loop
                // never runs, so that item's AuthorMail keeps its original case.
                for (int i = 1; i < contactSearchResultFeedItems.Count; i++)
                {
                    var currentResult = contactSearchResultFeedItems[i];
                    // FillMissingData keeps the target's value unless it is missing, so the
                    // earliest non-blank value in the group wins each field.
                    contactSearchResultFeedItem.Company = FillMissingData(contactSearchResultFeedItem.Company, currentResult.Company);
                    contactSearchResultFeedItem.PhoneNumber = FillMissingData(contactSearchResultFeedItem.PhoneNumber, currentResult.PhoneNumber);
                    contactSearchResultFeedItem.AvatarUrl = FillMissingData(contactSearchResultFeedItem.AvatarUrl, currentResult.AvatarUrl);
                    contactSearchResultFeedItem.ContactName = FillMissingData(contactSearchResultFeedItem.ContactName, currentResult.ContactName);
                    contactSearchResultFeedItem.AuthorMail = FillMissingData(contactSearchResultFeedItem.AuthorMail, currentResult.AuthorMail);
                    if (contactSearchResultFeedItem.AuthorMail != null)
                    {
                        contactSearchResultFeedItem.AuthorMail = contactSearchResultFeedItem.AuthorMail.ToLower();
                    }
                    foreach (var email in currentResult.ContactEmails)
                    {
                        if (!email.IsNullOrEmpty())
                        {
                            emailsHashSet.Add(email.ToLower());
                        }
                    }
                    foreach (var name in currentResult.ContactNames)
                    {
                        if (!name.IsNullOrEmpty())
                        {
                            namesHashSet.Add(name.ToLower());
                        }
                    }
                }
                if (emailsHashSet.Count > 0)
                {
                    // Both the collected names and the fallback group key are lowercase;
                    // HashSet.First gives no promise about which of several names is picked.
                    contactSearchResultFeedItem.ContactName = namesHashSet.Count > 0 ? namesHashSet.First() : contactName;
                    contactSearchResultFeedItem.ContactEmails = emailsHashSet.ToArray();
                    contactSearchResultFeedItem.ContactNames = namesHashSet.ToArray();
                }
                else
                {
                    contactSearchResultFeedItem = null;
                }
            }
            return contactSearchResultFeedItem;
        }

        /// <summary>
        /// Returns iterated only when first counts as missing. For strings that means empty; for
        /// everything else it means equal to default(T). A null string fails the "is string" test
        /// and is handled by the second branch, so it is replaced as well. Examples: ("", "Acme")
        /// gives "Acme", (null, "Acme") gives "Acme", ("x", "Acme") gives "x", ("", null) gives "",
        /// and for int, (0, 5) gives 5.
        /// </summary>
        public static T FillMissingData<T>(T first, T iterated)
        {
            if (first is string)
            {
                var current = first as string;
                var result = iterated as string;
                if (string.IsNullOrEmpty(current) && !string.IsNullOrEmpty(result))
                {
                    return iterated;
                }
            }
            else if (Equals(first, default(T)) && !Equals(iterated, default(T)))
            {
                return iterated;
            }
            return first;
        }

        /// <summary>
        /// The service's people are shown in its group, with its files.
        /// </summary>
        private static SocialDataTypes GetFeedsType(SocialDataTypes resultType)
        {
            return resultType == SocialDataTypes.User ? SocialDataTypes.File : resultType;
        }

        private void RaiseFeedsUpdatedEvent()
        {
            if (FeedsUpdated != null)
            {
                FeedsUpdated();
            }
        }
    }
}
