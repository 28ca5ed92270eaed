/*
 * Search answers each query from the service provider. An empty query loads recent places, either
 * from OverrideRecentPlaces or from the place service. A typed query starts a people search and,
 * in the place modes, a place fetch that is filtered locally. The two asynchronous answers join
 * through a shared counter and reach SearchCompleted as one array. InsertItem enforces the rules
 * on which items can sit together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Objects;

namespace CommonUI.AutoComplete
{
    /// <summary>
    /// Picks people and places of a service provider. A place stands alone: picking one replaces the
    /// items, and picking a person drops any place (and the other people unless AllowMultiplePeopleSelect).
    /// The People modes search people only; the others search people and places (the Exact mode matches
    /// names from their start). With ShowRecentPlaces an empty box offers the recent places (or what
    /// OverrideRecentPlaces gives) when it gets the focus.
    /// </summary>
    [System.ComponentModel.DesignerCategory("")]
    public class PeoplePlacesTextBox : ItemsTextBox<MinevioObjectBase>
    {
        /// <summary>
        /// Caps each source separately, so a people-and-places search can return up to 20 results:
        /// 10 people and 10 places.
        /// </summary>
        private const int MaxResults = 10;

        public PeoplePlacesTextBox()
        {
            // Several people may be picked unless a caller turns this off.
            AllowMultiplePeopleSelect = true;
            SearchPlaceFilter = SolvaTra.Common.Enums.SearchPlaceFilter.None;
        }

        /// <summary>
        /// The handler gets the search's operation handle and a callback it should call with the
        /// places; passing null completes the search with an empty list.
        /// </summary>
        public event Action<IOperationHandle, Action<MinevioObjectBase[]>> OverrideRecentPlaces;

        public PeoplePlacesSearchMode SearchMode { get; set; }

        public IMinevioServiceProvider ServiceProvider { get; set; }

        public bool ShowRecentPlaces { get; set; }

        public bool AllowMultiplePeopleSelect { get; set; }

        /// <summary>
        /// The content type (a MinevioObjectTypes value) whose recent places are offered.
        /// </summary>
        public int RecentPlacesContentType { get; set; }

        public SearchPlaceFilter SearchPlaceFilter { get; set; }

        private bool SearchesPlaces
        {
            // True for every mode except People and Peoples.
            get { return SearchMode != PeoplePlacesSearchMode.People && SearchMode != PeoplePlacesSearchMode.Peoples; }
        }

        protected override void InsertItem(List<MinevioObjectBase> items, MinevioObjectBase item)
        {
            // For example, with two people picked, inserting a place leaves only the place.
            // Inserting a third person instead removes any place and keeps both people. An item
            // whose Id is already present is skipped.
            if (item is MinevioContainer || !AllowMultiplePeopleSelect)
            {
                items.Clear();
            }
            else
            {
                items.RemoveAll(i => i is MinevioContainer);
            }
            if (!items.Any(i => Equals(i.Id, item.Id)))
            {
                items.Add(item);
            }
        }

        protected override void ShowSuggestionsForEmptyText()
        {
            if (ShowRecentPlaces && SearchesPlaces)
            {
                // An empty query is routed by Search to LoadRecentPlaces.
                StartSearch(string.Empty);
            }
        }

        protected override void Search(SearchData data)
        {
            var provider = ServiceProvider;
            if (provider == null)
            {
                // Without a provider the search still completes, with no results.
                SearchCompleted(data, new MinevioObjectBase[0]);
                return;
            }
            if (data.Query.Length == 0)
            {
                LoadRecentPlaces(provider, data);
                return;
            }
            // Slot 0 holds people and slot 1 holds places, so people always come first. A slot
            // stays null when places are not searched.
            var results = new List<MinevioObjectBase>[2];
            var pending = SearchesPlaces ? 2 : 1;
            Action<int, IEnumerable<MinevioObjectBase>> done = (index, found) =>
            {
                // The callbacks may arrive on different threads. The lock makes only the last one
                // reach SearchCompleted, which is called outside the lock.
                lock (results)
                {
                    results[index] = (found ?? Enumerable.Empty<MinevioObjectBase>()).ToList();
                    if (--pending > 0)
                    {
                        return;
                    }
                }
                SearchCompleted(data, results.Where(r => r != null).SelectMany(r => r).ToArray());
            };
            provider.SearchService.SearchSpotlight(data.Query, SpotlightSearchType.People, SearchPlaceFilter, MaxResults, data.OperationHandle, (found, ex) =>
            {
                // A failed source is logged but still counted as done, so the other source's
                // results are delivered.
                if (ex != null)
                {
                    LogSearchError(ex);
                }
                done(0, found != null && found.People != null ? found.People : null);
            });
            if (SearchesPlaces)
            {
                // Fetches the combined places without the recent-only flag and filters them by
                // name here, since the place service takes no query.
                provider.PlaceService.GetCombinedPlaces(false, RecentPlacesContentType, data.OperationHandle, (places, ex) =>
                {
                    if (ex != null)
                    {
                        LogSearchError(ex);
                    }
                    done(1, places == null ? null : places.Where(p => MatchesName(p.Name, data.Query)).Take(MaxResults).Cast<MinevioObjectBase>());
                });
            }
        }

        /// <summary>
        /// Whether a name fits the typed query: from its start in the Exact mode, anywhere otherwise; case ignored.
        /// </summary>
        public bool MatchesName(string name, string query)
        {
            // A missing name never matches.
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            return SearchMode == PeoplePlacesSearchMode.ExactSearchInPeopleAndPlaces
                ? name.StartsWith(query, StringComparison.CurrentCultureIgnoreCase)
                : name.IndexOf(query, StringComparison.CurrentCultureIgnoreCase) >= 0;
        }

        private void LoadRecentPlaces(IMinevioServiceProvider provider, SearchData data)
        {
            // The override takes precedence over the place service.
            if (OverrideRecentPlaces != null)
            {
                OverrideRecentPlaces(data.OperationHandle, places => SearchCompleted(data, places ?? new MinevioObjectBase[0]));
                return;
            }
            provider.PlaceService.GetCombinedPlaces(true, RecentPlacesContentType, data.OperationHandle, (places, ex) =>
            {
                if (ex != null)
                {
                    LogSearchError(ex);
                }
                SearchCompleted(data, places == null ? new MinevioObjectBase[0] : places.Cast<MinevioObjectBase>().ToArray());
            });
        }
    }
}
