namespace SolvaTra.Common.Objects
{
    /// <summary>
    /// One message of a split mail thread.
    /// </summary>
    public sealed class EmailThread
    {
        public Contact Sender { get; set; }

        public string HtmlBody { get; set; }
    }
}
