namespace SolvaTra.Outlook.Components.Indexing.Entities
{
    /// <summary>
    /// IndexingData format
    /// </summary>
    public sealed class IndexingData
    {
        /// <summary>
        /// Getter and Setter for Subject string
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// Getter and Setter for Body string
        /// </summary>
        public string Body { get; set; }

        /// <summary>
        /// Getter and Setter for From string
        /// </summary>
        public string From { get; set; }

        /// <summary>
        /// Getter and Setter for To string
        /// </summary>
        public string To { get; set; }

        /// <summary>
        /// Getter and Setter for Cc string
        /// </summary>
        public string Cc { get; set; }

        /// <summary>
        /// Getter and Setter for Attachments string
        /// </summary>
        public string Attachments { get; set; }

        /// <summary>
        /// No description is given here; like the fields above it, Data starts empty rather than
        /// null.
        /// </summary>
        public string Data { get; set; }

        /// <summary>
        /// Default Constructor for the type
        /// </summary>
        public IndexingData() : base()
        {
            // Every field starts empty instead of null, so readers can concatenate or test length
            // without null checks. Assigning null afterwards is still allowed.
            this.Subject = string.Empty;
            this.Body = string.Empty;
            this.From = string.Empty;
            this.To = string.Empty;
            this.Cc = string.Empty;
            this.Attachments = string.Empty;
            this.Data = string.Empty;
        }
    }
}
