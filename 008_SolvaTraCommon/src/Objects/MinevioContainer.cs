namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// A place (space, group, blog) at a service provider.
    /// </summary>
    public class MinevioContainer
    {
        public MinevioContainer(MinevioObjectId id)
        {
            Id = id;
        }

        public MinevioObjectId Id { get; private set; }

        public string Name { get; set; }

        public string CssClass { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
