// Stand-in for the Producteev service's people directory: a local network file (see LocalSocialProvider).
namespace SolvaTra.Providers.Producteev
{
    public sealed class ProducteevSocialProvider : LocalSocialProvider
    {
        public ProducteevSocialProvider()
            : base("Producteev", null, false)
        {
        }
    }
}
