/*
 * Search modes for a people-and-places box; PublishNewForm uses Peoples and
 * SearchInPeopleRecentAndPlaces.
 */
namespace CommonUI.AutoComplete
{
    public enum PeoplePlacesSearchMode
    {
        People,
        Peoples,
        ContainersByDefaultAndPeopleFromCollab,
        ExactSearchInPeopleAndPlaces,
        SearchInPeopleRecentAndPlaces
    }
}
