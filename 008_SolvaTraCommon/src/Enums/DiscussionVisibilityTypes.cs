namespace SolvaTra.Common.Enums
{
    /// <summary>
    /// The values are the indexes of the options of the discussion panel: in a place (a public
    /// discussion), specific people (a private one), the entire community.
    /// </summary>
    public enum DiscussionVisibilityTypes
    {
        Place = 0,
        Container = Place,
        Public = Place,
        Private = 1,
        SpecificPeople = Private,
        EntireCommunity = 2
    }
}
