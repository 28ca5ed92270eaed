/*
 * Collects the search results of one SocialDataTypes category for a single query, identified by a
 * search Guid. In unsorted mode, batches from AddFeeds go straight into Feeds. In sorted mode they
 * are buffered and released newest first only once no search is pending. The pending count starts
 * at a -99 sentinel that IncrementSearches converts and DecrementSearches lowers, and InProgress
 * reports it. UpdateCount accumulates TotalCount and HasMore, and RemoveFeedByEntryId lowers
 * TotalCount for removed mail entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Objects.SearchResults;
using SolvaTra.Common.Utilities;

namespace EltaRel.UI.Search
{
    public sealed class SearchResultsFeedsData
    {
        private readonly SocialDataTypes _type;
        private readonly Guid _searchGuid;
        private readonly string _query;
        private int _totalCount;
        private bool _hasMore;
        private readonly bool _sortResults;
        private readonly List<SearchResultItem> _sortedFeeds = new List<SearchResultItem>();
        private readonly List<SearchResultItem> _feeds = new List<SearchResultItem>();
        /// <summary>
        /// Counts pending searches. -99 means a query was given but no search has started yet. Any
        /// nonzero value counts as in progress.
        /// </summary>
        private int _searchCount = -1;
        private bool _firstFeeds = true;

        public SearchResultsFeedsData(SocialDataTypes type, Guid searchGuid, string query, bool sortResults)
        {
            _type = type;
            _searchGuid = searchGuid;
            _query = query;
            _sortResults = sortResults;
            // An empty query starts at 0, so it is never in progress. Otherwise the -99 sentinel
            // keeps InProgress true until the first IncrementSearches.
            _searchCount = query.IsNullOrEmpty() ? 0 : -99;
        }

        public SocialDataTypes Type
        {
            get { return _type; }
        }

        public Guid SearchGuid
        {
            get { return _searchGuid; }
        }

        public string Query
        {
            get { return _query; }
        }

        public IList<SearchResultItem> Feeds
        {
            get { return _feeds; }
        }

        public int FeedsCount
        {
            // Sums each item's TotalItemsCount, so an item standing for several grouped entries
            // counts as that many.
            get { return _feeds.Sum(item => item.TotalItemsCount); }
        }

        public int TotalCount
        {
            get { return _totalCount; }
        }

        public bool HasMore
        {
            get { return _hasMore; }
        }

        public bool InProgress
        {
            get { return _searchCount != 0; }
        }

        public void AddFeeds(ICollection<SearchResultItem> newFeeds)
        {
            if (_sortResults)
            {
                // In sorted mode, new items are only buffered until every pending search has
                // finished.
                if (!newFeeds.IsNullOrEmpty())
                {
                    _sortedFeeds.AddRange(newFeeds);
                }
                // Runs on each call made while the count is 0, including calls with no new items.
                // Each such call releases another batch from the buffer.
                if (_searchCount == 0)
                {
                    _sortedFeeds.Sort(_comparer);
                    // The item budget is 30 for the first release and 100 for each later one. An
                    // item is taken whole, so a release can go past the budget: with a budget of
                    // 30 and counts 10, 15 and 8, the budget goes 20, then 5, then -3, and 33
                    // entries are released.
                    int feedsCount = _firstFeeds ? 30 : 100;
                    while (feedsCount > 0 && _sortedFeeds.Count > 0)
                    {
                        SearchResultItem item = _sortedFeeds[0];
                        _sortedFeeds.RemoveAt(0);
                        feedsCount -= item.TotalItemsCount;
                        _feeds.Add(item);
                    }
                    _firstFeeds = false;
                }
            }
            else
            {
                if (!newFeeds.IsNullOrEmpty())
                {
                    _feeds.AddRange(newFeeds);
                }
            }
        }

        public void ReplaceFeeds(IEnumerable<SearchResultItem> newFeeds)
        {
            _feeds.Clear();
            if (!newFeeds.IsNullOrEmpty())
            {
                _feeds.AddRange(newFeeds);
            }
        }

        public void RemoveFeedByEntryId(string entryId)
        {
            if (!entryId.IsNullOrEmpty())
            {
                // Only the three mail-like types are searched. For any other type the call does
                // nothing.
                if (_type == SocialDataTypes.Mail || _type == SocialDataTypes.ConversationMail || _type == SocialDataTypes.TopMessages)
                {
                    _feeds.RemoveAll(item =>
                    {
                        bool removed = false;
                        switch (_type)
                        {
                            case SocialDataTypes.Mail:
                                EmailResultItem emailItem = (EmailResultItem)item;
                                // An email grouping several conversation items is never removed
                                // itself. Only matching conversation items are dropped, and each
                                // one lowers TotalCount.
                                if (emailItem.ConversationItemsCount > 1)
                                {
                                    emailItem.ConversationItems.RemoveAll(convItem =>
                                    {
                                        if (convItem.EntryId.Equals(entryId, StringComparison.OrdinalIgnoreCase))
                                        {
                                            _totalCount--;
                                            return true;
                                        }
                                        return false;
                                    });
                                    // When the grouped email's own entry was the one removed, it
                                    // takes the identity and sender fields of the first remaining
                                    // conversation item.
                                    if (emailItem.EntryId.Equals(entryId, StringComparison.OrdinalIgnoreCase))
                                    {
                                        emailItem.EntryId = emailItem.ConversationItems[0].EntryId;
                                        emailItem.SenderName = emailItem.ConversationItems[0].SenderName;
                                        emailItem.SenderEmail = emailItem.ConversationItems[0].SenderEmail;
                                        emailItem.AuthorMail = emailItem.ConversationItems[0].AuthorMail;
                                    }
                                }
                                else
                                {
                                    // A single-item email is removed whole when its EntryId
                                    // matches, ignoring case.
                                    removed = emailItem.EntryId.Equals(entryId, StringComparison.OrdinalIgnoreCase);
                                }
                                break;
                            case SocialDataTypes.ConversationMail:
                                removed = ((IndexingResultItem)item).EntryId.Equals(entryId, StringComparison.OrdinalIgnoreCase);
                                break;
                            default:
                                removed = ((IndexingResultItem)item).EntryId.Equals(entryId, StringComparison.OrdinalIgnoreCase);
                                break;
                        }
                        if (removed)
                        {
                            _totalCount--;
                        }
                        return removed;

                    });
                }
            }
        }

        public void IncrementSearches()
        {
            // The first call turns the -99 sentinel into 0 before incrementing, so that first
            // search brings the count to 1 rather than -98. Both steps use Interlocked because
            // searches may report from other threads.
            Interlocked.CompareExchange(ref _searchCount, 0, -99);
            Interlocked.Increment(ref _searchCount);
        }

        public void DecrementSearches()
        {
            Interlocked.Decrement(ref _searchCount);
        }

        public void UpdateCount(int count, bool hasMore)
        {
            // Adds each reported count to the running total, while hasMore is simply overwritten
            // by the latest report.
            _totalCount += count;
            _hasMore = hasMore;
        }

        public override string ToString()
        {
            return "Type: " + _type + ", FeedsCount: " + _feeds.Count + ", TotalCount: " + _totalCount + ", HasMore: " + _hasMore;
        }

        private static readonly SolvaTraFeedComparer _comparer = new SolvaTraFeedComparer();

        private sealed class SolvaTraFeedComparer : IComparer<SearchResultItem>
        {
            public int Compare(SearchResultItem x, SearchResultItem y)
            {
                var comparer = Comparer<DateTime>.Default.Compare(x.Time, y.Time);
                // Negates the default DateTime comparison so the sort puts the newest Time first.
                return 0 - comparer;
            }
        }

    }
}
