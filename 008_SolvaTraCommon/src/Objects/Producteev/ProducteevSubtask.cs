namespace SolvaTra.Common.Objects.Producteev
{
    /// <summary>
    /// A check-list entry of a task; Status 1 is open, 0 is done.
    /// </summary>
    public sealed class ProducteevSubtask : ProducteevObjectBase
    {
        public ProducteevSubtask(string id, string name, int status)
        {
            Id = id;
            Name = name;
            Status = status;
        }

        public override string Id { get; }

        public override string Name { get; }

        public int Status { get; }
    }
}
