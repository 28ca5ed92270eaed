namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// A document at a service provider as a picker lists it: which provider, its id and its file name.
    /// </summary>
    public class MinevioMiniDocumentMetadata
    {
        public MinevioMiniDocumentMetadata(string providerId, string documentId, string fileName)
        {
            ProviderId = providerId;
            DocumentId = documentId;
            FileName = fileName;
        }

        public string ProviderId { get; private set; }

        public string DocumentId { get; private set; }

        public string FileName { get; private set; }

        public override string ToString()
        {
            return string.Format("{0} [{1}/{2}]", FileName, ProviderId, DocumentId);
        }
    }
}
