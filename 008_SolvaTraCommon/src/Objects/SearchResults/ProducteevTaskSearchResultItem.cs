/*
 * A task search hit. Title and time go to SearchResultItem, and the network, project, creator and
 * status are fixed at construction.
 */
using System;
using SolvaTra.Common.Objects.Producteev;

namespace SolvaTra.Common.Objects.SearchResults
{
    public class ProducteevTaskSearchResultItem : SearchResultItem
    {
        public ProducteevTaskSearchResultItem(string title, DateTime time, string id, string networkId, string networkName, string project, string creator, ProducteevStatus status)
            : base(title, time)
        {
            Id = id;
            // Both the network id and its name are kept, so the hit can be shown without looking
            // the network up.
            NetworkId = networkId;
            NetworkName = networkName;
            Project = project;
            Creator = creator;
            Status = status;
        }

        public string Id { get; private set; }

        public string NetworkId { get; private set; }

        public string NetworkName { get; private set; }

        public string Project { get; private set; }

        public string Creator { get; private set; }

        public ProducteevStatus Status { get; private set; }
    }
}
