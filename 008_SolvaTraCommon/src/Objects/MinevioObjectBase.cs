namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// A person or place at a service provider: what pickers and lists show of it.
    /// </summary>
    public abstract class MinevioObjectBase
    {
        public MinevioObjectId Id { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// True for a guest from outside the provider's community.
        /// </summary>
        public bool IsExternal { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
