// Stand-in for a Producteev network the user belongs to: one "networks" entry of <AppDataPath>/Producteev.json.
using SolvaTra.Common.Enums;

namespace SolvaTra.Providers.Producteev
{
    public class ProducteevProvider
    {
        public ProducteevProvider(string providerId, string providerName)
        {
            ProviderId = providerId;
            ProviderName = providerName;
            TaskService = new ProducteevTaskService(providerId);
            NoteService = new ProducteevNoteService(providerId);
            FileService = new ProducteevFileService(providerId);
        }

        public string ProviderId { get; private set; }

        public string ProviderName { get; private set; }

        public ConnectionState ConnectionState
        {
            get { return ProducteevStore.Exists ? ConnectionState.ValidSession : ConnectionState.NoInternet; }
        }

        public ProducteevTaskService TaskService { get; private set; }

        public ProducteevNoteService NoteService { get; private set; }

        public ProducteevFileService FileService { get; private set; }

        public override string ToString()
        {
            return string.Format("{0} [{1}]", ProviderName, ProviderId);
        }
    }
}
