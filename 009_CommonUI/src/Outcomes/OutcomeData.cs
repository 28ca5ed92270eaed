namespace CommonUI.Outcomes
{
    /// <summary>
    /// What the user entered for setting an outcome.
    /// </summary>
    public class OutcomeData
    {
        public string Note { get; set; }

        public string ShareMessage { get; set; }

        public long[] UserIds { get; set; }

        public string UpdatedUrl { get; set; }
    }
}
