namespace SolvaTra.Common.Objects.Documents
{
    /// <summary>
    /// A published document: its id at the provider and where it can be opened.
    /// </summary>
    public class MinevioDocumentMetadata
    {
        public MinevioDocumentMetadata(string providerId, string documentId, string fileName, string uri)
        {
            ProviderId = providerId;
            DocumentId = documentId;
            FileName = fileName;
            Uri = uri;
        }

        public string ProviderId { get; private set; }

        public string DocumentId { get; private set; }

        public string FileName { get; private set; }

        public string Uri { get; private set; }
    }
}
