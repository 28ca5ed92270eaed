/*
 * The simplest ProducteevObjectBase: an immutable id and name with nothing more.
 */
namespace SolvaTra.Common.Objects.Producteev
{
    public sealed class ProducteevNetwork : ProducteevObjectBase
    {
        public ProducteevNetwork(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public override string Id { get; }

        public override string Name { get; }
    }
}
