namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// What an item posted to a service provider holds.
    /// </summary>
    public abstract class BaseItemProperties
    {
        public string ServiceProviderId { get; set; }

        public string Subject { get; set; }

        public string HtmlBody { get; set; }

        public SolvaTraAttachment[] Attachments { get; set; }
    }
}
