namespace SolvaTra.Common.Context.Events
{
    /// <summary>
    /// Asks the providers to check their connection often (Start) or to go back to their usual pace.
    /// </summary>
    public class RequestConnectivityCheckEventArgs : SolvaTraContextEventArgs
    {
        public RequestConnectivityCheckEventArgs(bool start)
        {
            Start = start;
        }

        public bool Start { get; private set; }

        protected override string GetArgsString()
        {
            return string.Format("Start: {0}", Start);
        }
    }
}
