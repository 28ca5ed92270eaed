namespace SolvaTra.Common.Context.Events
{
    /// <summary>
    /// Asks to show the task service tour; ShowAnyway shows it even when it was shown before.
    /// </summary>
    public class OpenProducteevTourEventsArgs : SolvaTraContextEventArgs
    {
        public OpenProducteevTourEventsArgs(bool showAnyway)
        {
            ShowAnyway = showAnyway;
        }

        public bool ShowAnyway { get; private set; }

        protected override string GetArgsString()
        {
            return "ShowAnyway: " + ShowAnyway;
        }
    }
}
