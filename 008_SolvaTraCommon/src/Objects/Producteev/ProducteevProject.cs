/*
 * Immutable project tied to its network by NetworkId.
 */
namespace SolvaTra.Common.Objects.Producteev
{
    public sealed class ProducteevProject : ProducteevObjectBase
    {
        public ProducteevProject(string id, string name, string networkId)
        {
            Id = id;
            Name = name;
            NetworkId = networkId;
        }

        public override string Id { get; }

        public override string Name { get; }

        public string NetworkId { get; private set; }

        /// <summary>
        /// A project named Launch with id 42 in network 7 prints as Launch (42) in 7.
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0} ({1}) in {2}", Name, Id, NetworkId);
        }
    }
}
