// Stand-in for the Producteev service connection: the networks of <AppDataPath>/Producteev.json, read again on each connectivity check.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;
using SolvaTra.Common.Context;
using SolvaTra.Common.Context.Events;
using SolvaTra.Common.Enums;
using SolvaTra.Common.Interfaces;
using SolvaTra.Common.Logging;
using SolvaTra.Common.Objects.Producteev;
using SolvaTra.Common.Objects.SearchResults;

namespace SolvaTra.Providers.Producteev
{
    public sealed class ProducteevManager
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ProducteevSocialProvider _socialProvider = new ProducteevSocialProvider();
        private List<ProducteevProvider> _providers = new List<ProducteevProvider>();

        public ISocialProvider SocialProvider
        {
            get { return _socialProvider; }
        }

        public ICollection<ProducteevProvider> Providers
        {
            get { return _providers; }
        }

        public bool HasAccount
        {
            get { return _providers.Count > 0; }
        }

        public ConnectionState ConnectionState
        {
            get { return !HasAccount ? ConnectionState.NotConnected : ProducteevStore.Exists ? ConnectionState.ValidSession : ConnectionState.NoInternet; }
        }

        public void Initialize()
        {
            LoadProviders();
        }

        /// <summary>
        /// The network with the id; the first network when the id is empty; null when there is none.
        /// </summary>
        public ProducteevProvider GetProviderById(string providerId)
        {
            var providers = _providers;
            return string.IsNullOrEmpty(providerId) ? providers.FirstOrDefault() : providers.FirstOrDefault(p => p.ProviderId == providerId);
        }

        public bool CheckConnectivity()
        {
            return CheckConnectivity(null);
        }

        /// <summary>
        /// Reads the networks again; true when the user belongs to at least one.
        /// </summary>
        public bool CheckConnectivity(IWin32Window owner)
        {
            LoadProviders();
            if (!HasAccount)
            {
                _log.WarnFormat("No task service network in [{0}]", ProducteevStore.DataPath);
            }

            return HasAccount;
        }

        /// <summary>
        /// Finds tasks of all networks whose title or notes hold the query, newest change first; page is 1-based.
        /// </summary>
        public void SearchTasks(string query, int page, int count, Action<SearchResultItem[], bool, Exception> callback)
        {
            ProducteevTaskService.Run(null, () => ProducteevStore.Read(data =>
            {
                var found = new List<Tuple<DateTime, SearchResultItem>>();
                foreach (var network in ((JArray)data["networks"] ?? new JArray()).OfType<JObject>())
                {
                    var notes = ProducteevStore.List(network, "notes").OfType<JObject>().ToList();
                    foreach (var task in ProducteevStore.List(network, "tasks").OfType<JObject>())
                    {
                        string id = (string)task["id"];
                        if (!Contains((string)task["title"], query) && !notes.Any(n => (string)n["task"] == id && Contains((string)n["message"], query)))
                        {
                            continue;
                        }

                        DateTime? time = (DateTime?)task["updated_at"] ?? (DateTime?)task["created_at"];
                        DateTime changed = time.HasValue ? time.Value.ToLocalTime() : DateTime.MinValue;
                        var creator = ProducteevJson.ToContact(ProducteevJson.User(network, (string)task["creator"]));
                        string project = (string)ProducteevStore.Find(network, "projects", (string)task["project"])["title"];
                        found.Add(Tuple.Create(changed, (SearchResultItem)new ProducteevTaskSearchResultItem(
                            (string)task["title"], changed, id, (string)network["id"], (string)network["title"], project, creator.Name,
                            (int?)task["status"] == 0 ? ProducteevStatus.Completed : ProducteevStatus.New)
                        {
                            Type = SocialDataTypes.ProducteevTask,
                            Link = ProducteevJson.TaskUrl(network, id)
                        }));
                    }
                }

                var ordered = found.OrderByDescending(f => f.Item1).Select(f => f.Item2).ToList();
                int skip = Math.Max(page - 1, 0) * count;
                return Tuple.Create(ordered.Skip(skip).Take(count).ToArray(), ordered.Count > skip + count);
            }), (Tuple<SearchResultItem[], bool> result, Exception e) => callback(result == null ? null : result.Item1, result != null && result.Item2, e));
        }

        private void LoadProviders()
        {
            var providers = new List<ProducteevProvider>();
            try
            {
                if (ProducteevStore.Exists)
                {
                    providers = ProducteevStore.Read(data => ((JArray)data["networks"] ?? new JArray()).OfType<JObject>()
                                                                 .Select(n => new ProducteevProvider((string)n["id"], (string)n["title"])).ToList());
                }
            }
            catch (Exception e)
            {
                _log.ErrorFormatEx("Failed to read the task service networks from [{0}]", e, ProducteevStore.DataPath);
                return;
            }

            var old = _providers;
            bool changed = old.Count != providers.Count || old.Where((p, i) => p.ProviderId != providers[i].ProviderId || p.ProviderName != providers[i].ProviderName).Any();
            if (!changed)
            {
                return;
            }

            _providers = providers;
            _log.InfoFormat("Task service networks: {0}", string.Join(", ", providers));
            if (SolvaTraContext.Context != null)
            {
                SolvaTraContext.Context.InvokeAsync(this, new ProducteevProvidersChangedEventArgs());
            }
        }

        private static bool Contains(string text, string query)
        {
            return string.IsNullOrEmpty(query) || (text != null && text.IndexOf(query, StringComparison.OrdinalIgnoreCase) >= 0);
        }
    }
}
