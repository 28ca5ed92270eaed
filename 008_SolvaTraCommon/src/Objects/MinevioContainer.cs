namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// A place (space, group, blog) at a service provider.
    /// </summary>
    public class MinevioContainer : MinevioObjectBase
    {
        public MinevioContainer(MinevioObjectId id)
        {
            Id = id;
        }

        public string CssClass { get; set; }
    }
}
