namespace SolvaTra.Common.Enums
{
    public enum DiscussionVisibilityTypes
    {
        Public = 0,
        EntireCommunity = Public,
        Place = 1,
        Container = Place,
        Private = 2,
        SpecificPeople = Private
    }
}
