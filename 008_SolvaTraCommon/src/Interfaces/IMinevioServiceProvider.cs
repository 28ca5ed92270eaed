namespace SolvaTra.Common.Interfaces
{
    public interface IMinevioServiceProvider
    {
        string ProviderName { get; }

        ISearchService SearchService { get; }

        IUserService UserService { get; }

        string UniqueId { get; }

        ISocialProvider SocialService { get; }
    }
}
