namespace SolvaTra.Common.Objects.Documents
{
    /// <summary>
    /// The server's answer to a document about to be published: valid, or the reasons it would be refused.
    /// </summary>
    public class PublishValidationResult
    {
        public PublishValidationResult(string[] errors)
        {
            Errors = errors ?? new string[0];
        }

        public string[] Errors { get; private set; }

        public bool IsValid
        {
            get { return Errors.Length == 0; }
        }

        public override string ToString()
        {
            return IsValid ? "Valid" : string.Join("; ", Errors);
        }
    }
}
