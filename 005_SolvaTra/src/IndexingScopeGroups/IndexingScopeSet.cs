using SolvaTra.Outlook.Components.Indexing.Entities;


namespace IndexingScopeGroups
{
    using IndexingModels;


    /// <summary>
    /// Holds four scopes that are fixed at construction. The constructor does not check them, so
    /// any of them may be null.
    /// </summary>
    internal sealed class IndexingScopeSet
    {
        private readonly IndexingScope primaryScope;
        private readonly IndexingScope secondaryScope;
        private readonly IndexingScope tertiaryScope;
        private readonly IndexingScope quaternaryScope;

        /// <summary>
        /// Arguments are stored in the order given; each getter returns the matching position.
        /// </summary>
        public IndexingScopeSet(IndexingScope primary, IndexingScope secondary, IndexingScope tertiary, IndexingScope quaternary)
        {
            primaryScope = primary;
            secondaryScope = secondary;
            tertiaryScope = tertiary;
            quaternaryScope = quaternary;
        }

        public IndexingScope GetPrimaryScope()
        {
            return primaryScope;
        }

        public IndexingScope GetSecondaryScope()
        {
            return secondaryScope;
        }

        public IndexingScope GetTertiaryScope()
        {
            return tertiaryScope;
        }

        public IndexingScope GetQuaternaryScope()
        {
            return quaternaryScope;
        }
    }
}
