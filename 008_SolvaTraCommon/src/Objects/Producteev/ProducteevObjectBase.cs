namespace SolvaTra.Common.Objects.Producteev
{
    /// <summary>
    /// Something of the task service that can be picked or filtered by: network, project, label, person.
    /// </summary>
    public abstract class ProducteevObjectBase
    {
        public abstract string Id { get; }

        public abstract string Name { get; }
    }
}
